/*
 * Backs a mobile alert or text-entry popup by exposing the fields of a CustomAlertData object as
 * bindable properties. Setting CustomAlertData raises a change notification for each read-through
 * property and seeds the editable NewEntryText from the data. The OK button's disabled state is
 * recomputed whenever the entry text or the error flag changes.
 */
using Fenberio.TraceViewer.Models;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Fenberio.TraceViewer.ViewModels
{
    public class CustomAlertPageMobileViewModel : BindableBase
    {
        private CustomAlertData _CustomAlertData;
        /// <summary>
        /// Assigning a new alert refreshes every derived property. NewEntryText is copied out of
        /// the data rather than read through it, so edits in the entry do not write back into
        /// CustomAlertData.
        /// </summary>
        public CustomAlertData CustomAlertData
        {
            get { return _CustomAlertData; }
            set
            {
                _CustomAlertData = value;

                RaisePropertyChanged(nameof(Title));
                RaisePropertyChanged(nameof(IsDisplayAlert));
                RaisePropertyChanged(nameof(Message));
                // NewEntryText's setter raises only DisableOkButton, so its own change
                // notification is raised on the next line.
                NewEntryText = CustomAlertData.NewEntryText;
                RaisePropertyChanged(nameof(NewEntryText));
                RaisePropertyChanged(nameof(FileExtension));
                RaisePropertyChanged(nameof(CancelText));
                RaisePropertyChanged(nameof(ConfirmText));
                RaisePropertyChanged(nameof(PlaceHolder));
            }
        }

        public string Title => CustomAlertData?.Title;

        /// <summary>
        /// With no alert data this reports true, which makes DisableOkButton false.
        /// </summary>
        public bool IsDisplayAlert => CustomAlertData == null || CustomAlertData.IsDisplayAlert;

        public string Message => CustomAlertData?.Message;

        public string PlaceHolder => CustomAlertData?.PlaceHolder;

        private string _NewEntryText;
        public string NewEntryText
        {
            get { return _NewEntryText; }
            set
            {
                _NewEntryText = value;
                RaisePropertyChanged(nameof(DisableOkButton));
            }
        }

        public string FileExtension => CustomAlertData?.FileExtension;

        public string CancelText => CustomAlertData?.CancelText;

        public string ConfirmText => CustomAlertData?.ConfirmText;

        /// <summary>
        /// True only for input dialogs (IsDisplayAlert false) whose entry is blank or whitespace,
        /// or that have an error flagged. For example, IsDisplayAlert false with NewEntryText "  "
        /// disables OK, while a display alert never disables it.
        /// </summary>
        public bool DisableOkButton
        {
            get
            {
                return  (string.IsNullOrWhiteSpace (NewEntryText) && !IsDisplayAlert) || 
                        (IsErrorPresent && !IsDisplayAlert);
            }
        }

        /// <summary>
        /// Setting this also refreshes ErrorMessage bindings, although ErrorMessage is stored
        /// separately and set on its own.
        /// </summary>
        private bool _IsErrorPresent;
        public bool IsErrorPresent
        {
            get { return _IsErrorPresent; }
            set
            {
                SetProperty(ref _IsErrorPresent, value);
                RaisePropertyChanged(nameof(DisableOkButton));
                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }

        private string _ErrorMessage;
        public string ErrorMessage
        {
            get { return _ErrorMessage; }
            set
            {
                SetProperty(ref _ErrorMessage, value);
            }
        }
    }
}
