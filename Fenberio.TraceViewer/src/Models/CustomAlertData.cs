namespace Fenberio.TraceViewer.Models
{
    /// <summary>
    /// What an alert shows. A null ConfirmText gives a single-button alert; with IsDisplayAlert
    /// false the mobile alert also asks for a name (NewEntryText, PlaceHolder, FileExtension).
    /// </summary>
    public class CustomAlertData
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string ConfirmText { get; set; }
        public string SecondaryConfirmText { get; set; }
        public string CancelText { get; set; }
        public string NewEntryText { get; set; }
        public string FileExtension { get; set; }
        public string PlaceHolder { get; set; }
        public bool IsDisplayAlert { get; set; }
        public bool IsMessageBox { get; set; }
        public bool IsTripleBtnAlert { get; set; }
        public bool IsConfirmBtnVisible { get; set; }
    }
}
