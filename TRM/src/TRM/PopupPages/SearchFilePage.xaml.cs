/*
 * Shows a popup where the user picks a file, and returns the choice to whoever awaits Show. Show
 * creates a pending result, pushes the popup, asks the view model to load files for the given tab,
 * and then waits. Back presses and the back button finish the result with null, and a tapped list
 * item finishes it with that file. A global flag is set while the page is visible, except on UWP
 * and macOS, and cleared when it disappears.
 */
using Fenberio.TraceViewer.Models;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Linq;
using System.Threading.Tasks;
using TRM.ViewModels;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace TRM.PopupPages
{
    public partial class SearchFilePage : PopupPage
    {
        /// <summary>
        /// Replaced on each Show. TrySetResult keeps only the first completion. Before Show it is
        /// null, so the handlers guard with ?.
        /// </summary>
        private TaskCompletionSource<FileInfoModel> _tcs;

        public SearchFilePage()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                this.BackgroundColor = Color.Transparent;
            }
            if (Device.RuntimePlatform == "iOS")
            {
                this.HasSystemPadding = false;
            }
        }
        protected override void OnAppearing()
        {
            SearchPageBackBtn.IsEnabled = true;
            if (Device.RuntimePlatform != "UWP")
            {
                if (Device.RuntimePlatform != "macOS")
                {
                    Common.GlobalFlags.ClsGlobalFlags.controlExitBackFlag = true;
                }
            }

            base.OnAppearing();
        }
        /// <summary>
        /// Returning true stops the default back handling, so the popup stays pushed while the
        /// caller gets null.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            _tcs?.TrySetResult(null);
            return true;
        }
        protected override void OnDisappearing()
        {
            Common.GlobalFlags.ClsGlobalFlags.controlExitBackFlag = false;
            base.OnDisappearing();
        }

        public async Task<FileInfoModel> Show(int tabIndex)
        {
            // Created before the push, so any handler that runs during the push completes this
            // call's task.
            _tcs = new TaskCompletionSource<FileInfoModel>();
            await this.Navigation.PushPopupAsync(this);
            if (BindingContext is SearchFilePageViewModel vm)
            {
                vm.GetFiles(tabIndex);
            }
            return await _tcs.Task;
        }
        private void ClearClicked(object sender, EventArgs e)
        {
            // Clearing the text raises TextChanged, which sends an empty search string to the view
            // model.
            SearchPageBackBtn.IsEnabled = false;
            SearchEntry.Text = string.Empty;
            SearchPageBackBtn.IsEnabled = true;
        }
        private async void BackClicked(object sender, EventArgs e)
        {
            // Disabled so a second tap cannot pop twice. The null result is set only after the
            // popup is removed.
            SearchPageBackBtn.IsEnabled = false;
            await Navigation.PopPopupAsync();
            _tcs?.TrySetResult(null);
        }
        private void EntrySearchTextChanged(object sender, TextChangedEventArgs e)
        {
            if (base.BindingContext is SearchFilePageViewModel vm)
            {
                vm.SearchTextChanged(e.NewTextValue);
            }
        }
        private async void SearchListItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (BindingContext is SearchFilePageViewModel vm)
            {
                // Not re-enabled here, so later taps are blocked.
                SearchList.IsEnabled = false;
                vm.IsSearchPageEnabled = false;
            }
            if (sender is ListView listView)
            {
                FileInfoModel fileModel = listView.SelectedItem as FileInfoModel;
                // The popup closes when traces exist, or when none exist and the file is a .pdf.
                // With no traces and a non-.pdf file, it stays open while the file is returned.
                if (!TraceManager.Current.Traces.Any())
                {
                    if (fileModel.Extension == ".pdf")
                    {
                        await this.Navigation.PopPopupAsync();
                    }
                }
                if (TraceManager.Current.Traces.Any())
                {
                    await this.Navigation.PopPopupAsync();
                }
                _tcs?.TrySetResult(fileModel);
            }
        }
    }
}
