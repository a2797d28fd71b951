/*
 * Shows a loading indicator with caller-supplied text in a popup that background taps and the back
 * button cannot dismiss; on desktop it focuses an entry once visible, elsewhere it applies a
 * themed background.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TRM.PopupPages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProgressBarPage : PopupPage
	{
		public ProgressBarPage(string progressBarText)
		{
			InitializeComponent();
			CloseWhenBackgroundIsClicked = false;
			LoadingIndicator.IsRunning = true;
			ProgressBarLbl.Text = progressBarText;
		}
		protected override async void OnAppearing()
		{
			base.OnAppearing();
			if (DeviceInfo.Idiom == DeviceIdiom.Desktop)
			{
				await Task.Run(() =>
				{
					// Polls every 50 ms on a pool thread so the UI thread stays free; the focus
					// call itself must go back to the main thread.
					while (!IsVisible)
					{
						Task.Delay(50).Wait();
					}
					MainThread.BeginInvokeOnMainThread(() =>
					{
						FocusEntry.Focus();
					});
				});
			}
			else
			{
				BackgroundColor = (Color)Application.Current.Resources["PopupBgColor"];
			}
		}

		protected override bool OnBackButtonPressed()
		{
			// Return true if you don't want to close this popup page when a back button is pressed
			return true;
		}

		private async void CloseClicked(System.Object sender, System.EventArgs e)
		{
			// Pops the topmost popup off the popup stack.
			await Navigation.PopPopupAsync();
		}
	}
}
