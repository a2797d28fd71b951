/*
 * Popup page for editing notes on mobile: it clears system padding on iOS, makes the background
 * transparent on iOS and Android, focuses the notes field when shown, and passes save and back
 * taps to the bound view model.
 */
using System;
using Fenberio.TraceViewer.ViewModels;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Rg.Plugins.Popup.Pages;

namespace Fenberio.TraceViewer.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotesMobilePage :PopupPage
    {
        public NotesMobilePage()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
            {
                HasSystemPadding  = false;
            }

            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                BackgroundColor = Color.Transparent;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Focusing after base.OnAppearing lets the user type into the notes field at once.
            TraceNotesTxt.Focus();
        }

        async void SaveClicked(object sender, EventArgs e)
        {
            // When BindingContext is null or another type, the tap does nothing.
            if (BindingContext is NotesMobilePageViewModel notesMobilePageViewModel)
                await notesMobilePageViewModel.SaveNotesAsync();
        }

        async void CustomNavBarNotesBackTapped(object sender, EventArgs e)
        {
            if (BindingContext is NotesMobilePageViewModel notesMobilePageViewModel)
                await notesMobilePageViewModel.GoBackAsync();
        }

    }
}
