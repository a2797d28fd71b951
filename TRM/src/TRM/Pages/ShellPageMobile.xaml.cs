/*
 * Keeps the flyout's open state and the view model's IsFlyoutPresented in step in both directions,
 * and mirrors that state into a global flag. It also pads the flyout on iOS phones by orientation.
 * Every size allocation is passed to DeviceUtil, but padding is redone only when the size differs
 * from the last one stored.
 */
using Fenberio.TraceViewer.Utilities;
using TRM.Models;
using TRM.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using System;
using System.ComponentModel;

namespace TRM.Pages
{
    public partial class ShellPageMobile : FlyoutPage
    {
        /// <summary>
        /// Last allocated size. Starting at zero makes the first real allocation count as a change.
        /// </summary>
        private double _Width = 0;
        private double _Height = 0;
        public ShellPageMobile()
        {

            InitializeComponent();
            // Subscribes only if the XAML set the binding context. A context assigned later is not
            // hooked.
            if (BindingContext is ShellPageMobileViewModel vm)
                vm.PropertyChanged += ViewModelPropertyChanged;
            PropertyChanged += FlyoutPropertyChanged;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            DeviceUtil.ChangeStatusProperty(width, height);
            if (width != _Width || height != _Height)
            {
                _Width = width;
                _Height = height;
                // Square sizes count as landscape, because portrait needs height strictly greater.
                bool isPortrait = _Height > _Width;
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Only iOS phones not reported small get padding. Landscape insets the left
                    // edge by 32.
                    if (Device.RuntimePlatform == "iOS" && DeviceInfo.Idiom == DeviceIdiom.Phone && !DeviceUtil.IsASmallDevice())
                    {
                        FlyoutStk.Padding = isPortrait ? new Thickness(0) : new Thickness(32, 0, 0, 0);
                    }
                });
            }
        }

        void FlyoutPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsPresented"))
            {
                if (BindingContext is ShellPageMobileViewModel vm)
                {
                    vm.PublishPopupOpenEvent();
                    // This write returns through ViewModelPropertyChanged, which sets IsPresented
                    // to the same value.
                    vm.IsFlyoutPresented = IsPresented;
                }
                if (IsPresented)
                {
                    // The flag is true exactly while the flyout is open.
                    Common.GlobalFlags.ClsGlobalFlags.controlExitBackFlag = true;
                }
                else
                {
                    Common.GlobalFlags.ClsGlobalFlags.controlExitBackFlag = false;
                }
            }
        }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName.Equals("IsFlyoutPresented") && this.BindingContext is ShellPageMobileViewModel model)
            {
                this.IsPresented = model.IsFlyoutPresented;
            }
        }
    }
}
