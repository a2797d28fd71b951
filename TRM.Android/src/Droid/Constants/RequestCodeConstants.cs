/*
 * Distinct integer request codes, one per named action: trace selection and saving, file picker
 * select and save, PDF, and Wi-Fi actions.
 */
namespace TRM.Droid.Constants
{
    public static class RequestCodeConstants
    {
        public const int SelectTraceRequestCode = 1;
        public const int SaveTraceRequestCode = 2;
        public const int FilePickerSelectRequestCode = 3;
        public const int FilePickerSaveRequestCode = 4;
        public const int PdfRequestCode = 6;
        public const int WifiRequestCode = 7;
        public const int OpenWifiSettingRequestCode = 8;
    }
}
