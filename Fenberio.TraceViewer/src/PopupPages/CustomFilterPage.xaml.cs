/*
 * A popup menu that offers file, sort, browse, project and dimension choices and hands the picked
 * choice back as a string to whoever awaited Show. Show pushes the page and waits on a
 * TaskCompletionSource; each choice handler disables its controls, pops the popup, then completes
 * that source with its own result string. Dismissing by background tap or back button completes it
 * with "false" instead, unless a choice is already underway. The constructor fills the view model
 * and highlights the saved sort order, and OnSizeAllocated fits the panel margins to device type
 * and orientation.
 */
using System;
using System.Threading.Tasks;
using Fenberio.TraceViewer.CustomRenderer;
using Fenberio.TraceViewer.Models;
using Fenberio.TraceViewer.Utilities;
using Fenberio.TraceViewer.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenberio.TraceViewer.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomFilterPage : PopUpBase
    {
        private double _Width;
        private double _Height;
        private readonly TraceEvent _EventData;

        /// <summary>
        /// Created anew by each Show call; the handlers complete it with TrySetResult, so only the
        /// first result counts and later ones are dropped without an exception.
        /// </summary>
        private TaskCompletionSource<string> _tcs;
        public CustomFilterPage(CustomFilterInfo info, TraceEvent eventData = null)
        {
            InitializeComponent();
            // Non-desktop devices get a 200 ms slide in and out from the bottom; desktop keeps the
            // default animation and fixes the panel width at 200 instead.
            if (!DeviceInfo.Idiom.Equals(DeviceIdiom.Desktop))
            {
                Animation = new SystemDialogAnimation
                {
                    DurationIn = 200,
                    DurationOut = 200,
                    PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom,
                    PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom,
                };
            }
            else
            {
                CustomFilterFrame.WidthRequest = 200;
            }
            _EventData = eventData;
            // Info and the dimension flag are applied only when the XAML-set BindingContext is a
            // CustomFilterPageViewModel; otherwise they are ignored.
            if (BindingContext is CustomFilterPageViewModel vm)
            {
                vm.CustomFilterInfo = info;
                // A null eventData also makes this true, because null never equals Undimensioned.
                vm.IsDimensioned = eventData?.EventType != (int)Common.Localizations.StringLists.EventType.EventTypeIndex.Undimensioned;
            }
            // With no saved preference, date descending is highlighted.
            var sortBy = Preferences.Get("SortBy", "sortbydatedescending");
            ChangeBackgroundSortBy(sortBy);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Each time the page appears, the choice stacks listed here are enabled again, since a
            // choice handler disables its group before closing.
            OpenStk.IsEnabled = DeleteStk.IsEnabled = ShareStk.IsEnabled = RenameStk.IsEnabled = SortByNameAscendingStk.IsEnabled = SortByNameDescendingStk.IsEnabled = SortByDateAscendingStk.IsEnabled = SortDateDescendingStk.IsEnabled = ImportStk.IsEnabled = NewProjectStk.IsEnabled = ExistingProjectStk.IsEnabled = true;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            DeviceUtil.ChangeStatusProperty(width, height);
            // Layout changes only when the size actually changes, because this override can run
            // repeatedly with the same size.
            if (width != _Width || height != _Height)
            {
                _Width = width;
                _Height = height;
                var isPortraitOrientation = _Height > _Width;
                // Small devices and any idiom other than phone or tablet keep the margins set in
                // XAML.
                if (!DeviceUtil.IsASmallDevice())
                {
                    switch (DeviceInfo.Idiom)
                    {
                        case DeviceIdiom type when type.Equals(DeviceIdiom.Phone):
                            // The -30 bottom margin applies in both orientations; phone landscape
                            // also adds 64 on each side.
                            CustomFilterStk.Margin = isPortraitOrientation ? new Thickness(0, 0, 0, -30) : new Thickness(64, 0, 64, -30);
                            break;
                        case DeviceIdiom type when type.Equals(DeviceIdiom.Tablet):
                            // The side margin scales with width: at width 900 each side is 150,
                            // leaving the middle two thirds for the panel.
                            CustomFilterStk.Margin = new Thickness(_Width / 6, 0, _Width / 6, -30);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The returned task stays pending until a handler or dismissal completes it; the popup is
        /// fully pushed before waiting begins.
        /// </summary>
        public async Task<string> Show()
        {
            _tcs = new TaskCompletionSource<string>();
            await Navigation.PushPopupAsync(this);
            return await _tcs.Task;
        }

        /// <summary>
        /// Each of the four sort rows gets PrimaryColor and a visible icon when it matches sortBy,
        /// otherwise SecondryColor and a hidden icon. A value that matches none of the four strings
        /// highlights no row.
        /// </summary>
        public void ChangeBackgroundSortBy(string sortBy)
        {
            SortDateDescendingLbl.TextColor = sortBy == "sortbydatedescending" ? (Color)Application.Current.Resources["PrimaryColor"] : (Color)Application.Current.Resources["SecondryColor"];
            DescendingDateIconLbl.IsVisible = sortBy == "sortbydatedescending";
            SortDateAscendingLbl.TextColor = sortBy == "sortbydateascending" ? (Color)Application.Current.Resources["PrimaryColor"] : (Color)Application.Current.Resources["SecondryColor"];
            AscendingDateIconLbl.IsVisible = sortBy == "sortbydateascending";
            SortNameAscendingLbl.TextColor = sortBy == "sortbynameascending" ? (Color)Application.Current.Resources["PrimaryColor"] : (Color)Application.Current.Resources["SecondryColor"];
            NameAscendingIconLbl.IsVisible = sortBy == "sortbynameascending";
            SortNameDescendingLbl.TextColor = sortBy == "sortbynamedescending" ? (Color)Application.Current.Resources["PrimaryColor"] : (Color)Application.Current.Resources["SecondryColor"];
            NameDescendingIconLbl.IsVisible = sortBy == "sortbynamedescending";
        }

        /// <summary>
        /// Buttons are disabled before the await so a second tap during the close animation cannot
        /// start another choice. Disabling CustomFilter also stops the dismissal paths from
        /// completing with "false", and the result is set after the pop so the caller resumes once
        /// the popup is gone.
        /// </summary>
        private async void StkClickedOpen(object sender, EventArgs e)
        {
            OpenStk.IsEnabled = DeleteStk.IsEnabled = ShareStk.IsEnabled = RenameStk.IsEnabled = ImportStk.IsEnabled = false;
            CustomFilter.IsEnabled = false;
            await Navigation.PopPopupAsync();
            _tcs?.TrySetResult("open");
        }

        private async void StkClickedDelete(object sender, EventArgs e)
        {
            OpenStk.IsEnabled = DeleteStk.IsEnabled = ShareStk.IsEnabled = RenameStk.IsEnabled = ImportStk.IsEnabled = false;
            // Disabling the whole page makes the dismissal checks fail, so a background tap or
            // back press during the pop cannot win with "false".
            IsEnabled = false;
            await Navigation.PopPopupAsync();
            _tcs?.TrySetResult("delete");
        }

        private async void StkClickedShare(object sender, EventArgs e)
        {
            OpenStk.IsEnabled = DeleteStk.IsEnabled = ShareStk.IsEnabled = RenameStk.IsEnabled = ImportStk.IsEnabled = false;
            IsEnabled = false;
            await Navigation.PopPopupAsync();
            _tcs?.TrySetResult("share");
        }

        private async void StkClickedRename(object sender, EventArgs e)
        {
            OpenStk.IsEnabled = DeleteStk.IsEnabled = ShareStk.IsEnabled = RenameStk.IsEnabled = ImportStk.IsEnabled = false;
            IsEnabled = false;
            await Navigation.PopPopupAsync();
            _tcs?.TrySetResult("rename");
        }

        private async void StkClickedSortByAscendingName(object sender, EventArgs e)
        {
            SortByNameAscendingStk.IsEnabled = SortByNameDescendingStk.IsEnabled = SortByDateAscendingStk.IsEnabled = SortDateDescendingStk.IsEnabled = false;
            IsEnabled = false;
            await Navigation.PopPopupAsync();
            _tcs?.TrySetResult("sortbynameascending");
        }

        private async void StkClickedSortByDescendingName(object sender, EventArgs e)
        {
            SortByNameAscendingStk.IsEnabled = SortByNameDescendingStk.IsEnabled = SortByDateAscendingStk.IsEnabled = SortDateDescendingStk.IsEnabled = false;
            IsEnabled = false;
            await Navigation.PopPopupAsync();
            _tcs?.TrySetResult("sortbynamedescending");
        }

        private async void StkClickedSortByNewDate(object sender, EventArgs e)
        {
            SortByNameAscendingStk.IsEnabled = SortByNameDescendingStk.IsEnabled = SortByDateAscendingStk.IsEnabled = SortDateDescendingStk.IsEnabled = false;
            IsEnabled = false;
            await Navigation.PopPopupAsync();
            _tcs?.TrySetResult("sortbydatedescending");
        }

        private async void StkClickedSortByOldDate(object sender, EventArgs e)
        {
            SortByNameAscendingStk.IsEnabled = SortByNameDescendingStk.IsEnabled = SortByDateAscendingStk.IsEnabled = SortDateDescendingStk.IsEnabled = false;
            IsEnabled = false;
            await Navigation.PopPopupAsync();
            _tcs?.TrySetResult("sortbydateascending");
        }

        private async void StkClickedDevice(object sender, EventArgs e)
        {
            // The two browse choices return "browseremote" from the device row and
            // "browseotherlocations" from the other row.
            BrowseOtherStk.IsEnabled = BrowseDeviceStk.IsEnabled = false;
            IsEnabled = false;
            await Navigation.PopPopupAsync();
            _tcs?.TrySetResult("browseremote");
        }

        private async void StkClickedOtherLocation(object sender, EventArgs e)
        {
            BrowseOtherStk.IsEnabled = BrowseDeviceStk.IsEnabled = false;
            IsEnabled = false;
            await Navigation.PopPopupAsync();
            _tcs?.TrySetResult("browseotherlocations");
        }

        private async void StkClickedImport(object sender, EventArgs e)
        {
            OpenStk.IsEnabled = DeleteStk.IsEnabled = ShareStk.IsEnabled = RenameStk.IsEnabled = ImportStk.IsEnabled = false;
            IsEnabled = false;
            await Navigation.PopPopupAsync();
            _tcs?.TrySetResult("import");
        }

        private async void StkClickedNewProject(object sender, EventArgs e)
        {
            NewProjectStk.IsEnabled = ExistingProjectStk.IsEnabled = false;
            IsEnabled = false;
            await Navigation.PopPopupAsync();
            _tcs?.TrySetResult("newproject");
        }

        private async void StkClickedExistingProject(object sender, EventArgs e)
        {
            NewProjectStk.IsEnabled = ExistingProjectStk.IsEnabled = false;
            IsEnabled = false;
            await Navigation.PopPopupAsync();
            _tcs?.TrySetResult("existingproject");
        }

        /// <summary>
        /// Toggling the box raises DimensionCheckBoxCheckedChanged, which may also pop and set
        /// "dimensioned"; TrySetResult keeps the repeated result harmless.
        /// </summary>
        private async void StkClickedDimension(object sender, EventArgs e)
        {
            DeleteStk.IsEnabled = DimensionStk.IsEnabled = false;
            IsEnabled = false;
            DimensionCheckBox.IsChecked = !DimensionCheckBox.IsChecked;
            await Navigation.PopPopupAsync();
            _tcs?.TrySetResult("dimensioned");
        }

        private void PopupBackgroundClicked(object sender, EventArgs e)
        {
            // On platforms other than Android and iOS a background tap leaves the task pending.
            if (Xamarin.Forms.Device.RuntimePlatform == "Android" || Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                // A dismissal counts as "false" only while CustomFilter and the page are enabled.
                // Once a choice handler has disabled either, the choice result stands.
                if (CustomFilter.IsEnabled && IsEnabled)
                    _tcs?.TrySetResult("false");
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // The result is set before the base call, which decides whether the back press closes
            // the popup.
            if (CustomFilter.IsEnabled && IsEnabled)
                _tcs?.TrySetResult("false");
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Reacts to any change of the box, whether from a tap on the box itself or from
        /// StkClickedDimension.
        /// </summary>
        private async void DimensionCheckBoxCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // With no event data the change is ignored and the popup stays open.
            if (_EventData == null)
                return;
            // Pops only while some popup is on the stack, so a change raised after the popup has
            // already closed does nothing.
            if (PopupNavigation.Instance.PopupStack.Count != 0)
            {
                await Navigation.PopPopupAsync();
                _tcs?.TrySetResult("dimensioned");
            }
        }
    }
}
