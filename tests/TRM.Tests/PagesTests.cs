using System;
using System.Linq;
using Rg.Plugins.Popup.Services;
using TRM.Models;
using TRM.PopupPages;
using TRM.ViewModels;
using Xunit;
using FTV = Fenberio.TraceViewer;

namespace TRM.Tests
{
    public class PagesTests
    {
        /// <summary>
        /// Every page and popup of App.RegisterTypes that opens without parameters opens by its registered name through
        /// the app's own navigation (the shell's, as a flyout entry naming it does), its XAML and resources load, and
        /// it shows with its registered view model. The pages opened with parameters or constructor text are opened by
        /// their jobs' tests.
        /// </summary>
        [Fact]
        public void EachRegisteredPageOpensWithItsViewModel()
        {
            Phone.Start();
            Assert.IsType<ShellPageMobileViewModel>(Phone.Run(() => Phone.Shell.BindingContext));
            Assert.IsType<MainPageViewModel>(Phone.Run(() => Phone.MainPage.BindingContext));

            var shell = Phone.Run(() => (ShellPageMobileViewModel)Phone.Shell.BindingContext);
            var pages = new (Type Page, Type ViewModel)[]
            {
                (typeof(FilesPage), typeof(FilesPageViewModel)),
                (typeof(FTV.PopupPages.CustomFilterPage), typeof(FTV.ViewModels.CustomFilterPageViewModel)),
                (typeof(FTV.PopupPages.CustomAlertPageMobile), typeof(FTV.ViewModels.CustomAlertPageMobileViewModel)),
                (typeof(FTV.PopupPages.CustomAlertPage), typeof(FTV.ViewModels.CustomAlertPageViewModel)),
                (typeof(WalkthroughPageMobile), typeof(WalkthroughMobilePageViewModel)),
                (typeof(OnboardingPage), typeof(OnboardingPageViewModel)),
                (typeof(LogPage), typeof(LogPageViewModel)),
                (typeof(SystemSettingPage), typeof(SystemSettingPageViewModel)),
                (typeof(ProjectSettingPage), typeof(ProjectSettingPageViewModel)),
                (typeof(WiFiSettingPage), typeof(WiFiSettingPageViewModel)),
                (typeof(RemoteFilesPage), typeof(RemoteFilesPageViewModel)),
                (typeof(HelpSettingPage), typeof(HelpSettingUWPPageViewModel)),
                (typeof(SearchFilePage), typeof(SearchFilePageViewModel)),
            };
            foreach (var (pageType, viewModelType) in pages)
            {
                Phone.Run(() => shell.NavigateCommand.Execute(new FlyoutPageItem { PageName = pageType.Name }));
                Phone.WaitFor(() => Phone.Popups.LastOrDefault()?.GetType() == pageType);
                Assert.IsType(viewModelType, Phone.Run(() => Phone.Popups.Last().BindingContext));
                Phone.Run(() => PopupNavigation.Instance.PopAllAsync(false));
                Phone.WaitFor(() => Phone.Popups.Count == 0);
            }
            Assert.Empty(Phone.Crashes);
        }
    }
}
