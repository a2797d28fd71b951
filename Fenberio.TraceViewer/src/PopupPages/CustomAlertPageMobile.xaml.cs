/*
 * Shows a popup that either asks for confirmation or collects a filename, then hands the answer
 * back to an awaiting caller. Show pushes the page and awaits a TaskCompletionSource, which the
 * cancel, confirm and back-button handlers complete with "true", "false" or the trimmed entry
 * text. The constructor sets which controls are visible from the alert data. The view model in
 * BindingContext receives that data and holds the validation state set as the text changes.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Fenberio.TraceViewer.Models;
using Fenberio.TraceViewer.Utilities;
using Fenberio.TraceViewer.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenberio.TraceViewer.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomAlertPageMobile : PopupPage
    {
        /// <summary>
        /// Show creates this anew on each call, and handlers complete it with TrySetResult, so only
        /// the first result counts. A result set before Show runs is dropped.
        /// </summary>
        TaskCompletionSource<string> _tcs;
        /// <summary>
        /// The last allocated size is kept so the frame width is recomputed only when the size
        /// really changes.
        /// </summary>
        double _Width;
        double _Height;
        bool _IsDisplayAlert;
        public CustomAlertPageMobile(CustomAlertData data, bool editor = true, double lineHeight = 1)
        {
            InitializeComponent();
            _IsDisplayAlert = data.IsDisplayAlert;
            messageLbl.LineHeight = lineHeight;
            ConfirmBtn.IsVisible = editor;
            // The text entry is shown only when the data is not a plain alert.
            CustomEntryStk.IsVisible = !_IsDisplayAlert;
            // If BindingContext is not this view model type, the alert data is not passed on.
            if (BindingContext is CustomAlertPageMobileViewModel viewModel)
            {
                viewModel.CustomAlertData = data;
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The handlers disable both buttons to block double taps, so they are enabled again
            // each time the page appears.
            CancelBtn.IsEnabled = true;
            ConfirmBtn.IsEnabled = true;
        }
        public async Task<string> Show()
        {

            _tcs = new TaskCompletionSource<string>();

            await Application.Current.MainPage.Navigation.PushPopupAsync(this);
            // This finishes only when a handler sets the result.
            return await _tcs.Task;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            DeviceUtil.ChangeStatusProperty(width, height);
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (width != _Width || height != _Height)
                {
                    _Width = width;
                    _Height = height;
                    // For example, a 400x800 portrait phone gives 400/1.3 ≈ 307.7, a landscape
                    // 800x400 phone gives 800/1.8 ≈ 444.4, and a tablet always takes half the
                    // width.
                    bool isPortrait = _Height > _Width;
                    if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
                    {
                        CustomAlertFrame.WidthRequest = width / 2;
                    }
                    else
                    {
                        CustomAlertFrame.WidthRequest = isPortrait ? (width / 1.3) : (width / 1.8);
                    }
                }
            });
        }
        protected override bool OnBackButtonPressed()
        {
            CancelBtn.IsEnabled = ConfirmBtn.IsEnabled = false;
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                _tcs?.TrySetResult("false");
            }

            return base.OnBackButtonPressed();
        }

        async void BtnCancelClicked(object sender, EventArgs e)
        {
            CancelBtn.IsEnabled = ConfirmBtn.IsEnabled = false;
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                // The popup is popped before the result is set, so the caller resumes after it is
                // gone.
                await Navigation.PopPopupAsync();
                _tcs?.TrySetResult("false");
            }
        }
        async void BtnConfirmClicked(object sender, EventArgs e)
        {
            if (BindingContext is CustomAlertPageMobileViewModel vm)
            {
                // While the view model disables OK, a tap does nothing and both buttons stay
                // enabled.
                if (vm.DisableOkButton)
                {
                    return;
                }
                CancelBtn.IsEnabled = ConfirmBtn.IsEnabled = false;
                await Navigation.PopPopupAsync();
                if(_IsDisplayAlert)
                {
                    _tcs?.TrySetResult("true");
                }
                else
                {
                    // This returns the current entry text, not vm.NewEntryText.
                    _tcs?.TrySetResult(TextCustomEntry.Text.Trim());
                }
               
            }
        }
        void TextNewNameTextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is Entry entry && BindingContext is CustomAlertPageMobileViewModel vm)
            {
                var text = entry?.Text.Trim();
                // Empty or whitespace text skips the checks and leaves the earlier error state as
                // it was.
                if (!string.IsNullOrWhiteSpace(text))
                {
                    string strRegex = "^[a-zA-Z0-9._\\- \\(\\)]+$";
                    Regex re = new Regex(strRegex);

                    // The extension check runs first. For example, ".log" fails for its leading
                    // dot, and "my file (1).txt" passes the pattern.
                    var startWithDot = text.IndexOf(".") == 0;
                    if (entry?.Text.Trim() == vm.FileExtension)
                    {
                        vm.IsErrorPresent = true;
                        vm.ErrorMessage = "Extension cannot be used as name";
                    }
                    else if (!re.IsMatch(text) || startWithDot)
                    {
                        vm.IsErrorPresent = true;
                        vm.ErrorMessage = "Invalid filename";
                    }
                    else
                    {
                        vm.IsErrorPresent = false;
                        vm.ErrorMessage = string.Empty;
                        // NewEntryText is updated only when the text is valid.
                        vm.NewEntryText = text;
                    }
                }
            }
        }
    }
}
