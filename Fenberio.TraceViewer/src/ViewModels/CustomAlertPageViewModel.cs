/*
 * Exposes a desktop-style alert's data to its view as bindable properties that tolerate null, and
 * picks the cancel button's colours from application resources. Assigning a different
 * CustomAlertData object raises change notifications for every derived property at once, and the
 * getters then read through to the new data. Message boxes get a primary-coloured cancel button
 * with white text; other alerts get a secondary button with dark text.
 */
using Prism.Mvvm;
using Xamarin.Forms;
using Prism.Navigation;
using Fenberio.TraceViewer.Models;
using Prism.Events;
using Fenberio.TraceViewer.Events;
using Fenberio.TraceViewer.Utilities;

namespace Fenberio.TraceViewer.ViewModels
{
    public class CustomAlertPageViewModel : BindableBase
    {
        private readonly IEventAggregator _EventAggregator;
        public CustomAlertPageViewModel(IEventAggregator eventAggregator)
        {
            _EventAggregator = eventAggregator;
        }

        private CustomAlertData _CustomAlertData;
        public CustomAlertData CustomAlertData
        {
            get { return _CustomAlertData; }
            set
            {
                // This is a reference comparison: reassigning the same object raises nothing, so
                // changes made inside an already-set CustomAlertData are not pushed to the view.
                if (_CustomAlertData != value)
                {
                    _CustomAlertData = value;

                    RaisePropertyChanged(nameof(Title));
                    RaisePropertyChanged(nameof(IsTripleBtnAlert));
                    RaisePropertyChanged(nameof(Message));
                    RaisePropertyChanged(nameof(CancelText));
                    RaisePropertyChanged(nameof(ConfirmText));
                    RaisePropertyChanged(nameof(SecondaryConfirmText));
                    RaisePropertyChanged(nameof(IsConfirmBtnVisible));
                    RaisePropertyChanged(nameof(CancelBtnColor));
                    RaisePropertyChanged(nameof(CancelBtnTextColor));
                    RaisePropertyChanged(nameof(IsMessageBox));
                }
            }
        }

        public string Title => CustomAlertData?.Title;

        /// <summary>
        /// Boolean flags fall back to false when no alert data is set, while text properties fall
        /// back to null.
        /// </summary>
        public bool IsTripleBtnAlert => CustomAlertData != null && CustomAlertData.IsTripleBtnAlert;

        public bool IsMessageBox => CustomAlertData != null && CustomAlertData.IsMessageBox;

        public string Message => CustomAlertData?.Message;

        public string CancelText => CustomAlertData?.CancelText;

        public Color CancelBtnColor
        {
            get
            {
                // The colour resources are looked up on every get from Application.Current. The
                // key must exist in the resource dictionary and hold a Color for the cast to
                // succeed.
                if(IsMessageBox)
                {
                    return (Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
                }
                return (Color)Xamarin.Forms.Application.Current.Resources["SecondaryButtonDesktopColor"];
            }
        }

        public Color CancelBtnTextColor
        {
            get
            {
                if (IsMessageBox)
                {
                    return (Color)Xamarin.Forms.Application.Current.Resources["PrimaryWhite"];
                }
                return (Color)Xamarin.Forms.Application.Current.Resources["DarkTextDesktopColor"];
            }
        }

        public string ConfirmText => CustomAlertData?.ConfirmText;

        public string SecondaryConfirmText => CustomAlertData?.SecondaryConfirmText;

        public bool IsConfirmBtnVisible => CustomAlertData != null && CustomAlertData.IsConfirmBtnVisible;
    }
}
