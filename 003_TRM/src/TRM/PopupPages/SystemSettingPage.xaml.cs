#nullable enable
using System;
using System.Threading.Tasks;
using Common.GlobalFlags;
using Fenberio.TraceViewer.Utilities;
using Prism.Events;
using Prism.Navigation;
using TRM.Events;
using TRM.Utilities;
using TRM.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TRM.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SystemSettingPage: Fenberio.TraceViewer.CustomRenderer.PopUpBase
    {
        /// <summary>
        /// These hold the last allocated size so that repeated size allocations with the same
        /// dimensions do not redo the layout.
        /// </summary>
        private double _Width = 0;
        private double _Height = 0;
        
        public SystemSettingPage()
        {
            InitializeComponent();

            if (Device.RuntimePlatform is "iOS" or "Android")
            {
                BackgroundColor = Color.Transparent;
            }

            if(Device.RuntimePlatform == "iOS")
            {
                HasSystemPadding = false;
            }

            CloseWhenBackgroundIsClicked = false;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            ClsGlobalFlags.controlPopBackFlag = false;
            
            if (Device.RuntimePlatform is "UWP" or "macOS")
            {
                await Task.Run(() =>
                {
                    // On UWP and macOS this polls every 50 ms on a worker thread until the page
                    // becomes visible. Focus is always marshalled back to the main thread, because
                    // controls can only be touched there.
                    while (!IsVisible)
                    {
                        Task.Delay(50).Wait();
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            ShowGridlinesCheckbox.Focus();
                        });
                    }
                });
            }
            else
            {
                // On mobile the main page is hidden while the popup is open. OnDisappearing makes
                // it visible again.
                if(BindingContext is SystemSettingPageViewModel viewModel) viewModel.ChangeMainPageVisibility(false);
            }   
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (!(BindingContext is SystemSettingPageViewModel viewModel)) return;
            viewModel.ChangeMainPageVisibility(true);
            // Closing the popup always selects menu entry 1 again, but only when the binding
            // context is the expected view model.
            viewModel.PublishMenuSelectionChangeEvent(new MenuSelectionChangeEventData { MenuId = 1 });
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true swallows the hardware back button, so the popup can only be closed
            // through its own navigation bar.
            return true;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            
            DeviceUtil.ChangeStatusProperty(width, height);

            // Re-layout is skipped when the height is unchanged and either the width is unchanged
            // or the device is small, so small devices keep their first layout until the height
            // changes.
            if ((DeviceUtil.IsASmallDevice() || width == _Width) && height == _Height) return;
            _Width = width;
            _Height = height;
                
            // Height greater than width is treated as "landscape" here, which selects the stacked
            // vertical layout. For example, 400x800 gives a vertical stack with spacing 14.
            var isLandscape = _Height > _Width;

            SystemDetailsStk.Orientation = isLandscape ? StackOrientation.Vertical : StackOrientation.Horizontal;
            // In the horizontal layout, spacing scales with width. For example, a width of 1400
            // gives 1400 / 14 = 100.
            SystemDetailsStk.Spacing = isLandscape ? 14 : _Width / 14;
            SystemDetailsStk.Margin = isLandscape
                ? new Thickness(18, 18, 24, 0)
                : new Thickness(18, 18, 18, 0);

            RadioButtonStk.Orientation = isLandscape ? StackOrientation.Vertical : StackOrientation.Horizontal;
            RadioButtonStk.Spacing = isLandscape ? 12 : _Width / 20;
            RadioButtonStk.Margin = isLandscape
                ? new Thickness(-5, 12, 0, 0)
                : new Thickness(-5, 6, 0, 6);

            RadioButtonBoxView.IsVisible = isLandscape;
            HeightBox.IsVisible = isLandscape;
            ConnectionsHeightBox.IsVisible = !isLandscape;
        }
        
        private void GridLinesSwitchToggled(object? sender, ToggledEventArgs e)
        {
            if (!(BindingContext is SystemSettingPageViewModel viewModel)) return;
            if (Device.RuntimePlatform is "Android" or "iOS") viewModel.PublishFunction();
        }
        
        private void TxtLabelCountFocused(object sender, EventArgs e)
        {
            if(!(sender is Entry entry) || !(BindingContext is SystemSettingPageViewModel viewModel)) return;
            // The count text is saved on focus so the view model has the previous value to compare
            // against on unfocus.
            viewModel.LastFocusedCountValue = entry.Text;
        }
        
        private void XLabelCountUnfocused(object sender, EventArgs e)
        {
            if (BindingContext is not SystemSettingPageViewModel viewModel) return;
            viewModel.XLabelUnfocus();
        }
        
        private void OnLblCountTextChanging(object sender, EventArgs args)
        {
            if (BindingContext is not SystemSettingPageViewModel viewModel) return;
            viewModel.XLabelTextChanging();
        }

        private async void CustomNavBarSystemSettingsBackTapped(object? sender, EventArgs e)
        {
            if (BindingContext is SystemSettingPageViewModel viewModel)
            {
                await viewModel.NavigateToHome();
            }
        }
    }
}
