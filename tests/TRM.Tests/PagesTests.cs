using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Fenberio.TraceViewer.Models;
using Fenberio.TraceViewer.Utilities;
using Prism.Navigation;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using TRM.PopupPages;
using TRM.Utilities;
using TRM.ViewModels;
using Xamarin.Forms;
using Xunit;
using FTV = Fenberio.TraceViewer;

namespace TRM.Tests
{
    public class PagesTests
    {
        /// <summary>
        /// Every page and popup of App.RegisterTypes opens as the app opens it (by its registered name through the
        /// main page view model's navigation service, with the parameters the app passes), its XAML and resources
        /// load, and it shows with its registered view model.
        /// </summary>
        [Fact]
        public void EachRegisteredPageOpensWithItsViewModel()
        {
            Phone.Start();
            Assert.IsType<ShellPageMobileViewModel>(Phone.Run(() => Phone.Shell.BindingContext));
            Assert.IsType<MainPageViewModel>(Phone.Run(() => Phone.MainPage.BindingContext));

            var navigation = (INavigationService)typeof(MainPageViewModel)
                .GetField("_NavigationService", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Phone.Main);
            var trace = Phone.Run(() => TraceUtil.GetTrace(new TraceFileInfo { TraceJson = File.ReadAllText(Phone.Data("traces/feeder.tdr")) }, 3000));
            // The trace list sets the info trace before it opens TraceInfoPage.
            Phone.Run(() => TraceManager.Current.InfoTrace = trace);
            var none = new NavigationParameters();
            var pages = new (string Name, INavigationParameters Parameters, Type Page, Type ViewModel)[]
            {
                ("FilesPage", none, typeof(FilesPage), typeof(FilesPageViewModel)),
                ("CustomFilterPage", none, typeof(FTV.PopupPages.CustomFilterPage), typeof(FTV.ViewModels.CustomFilterPageViewModel)),
                ("CustomAlertPageMobile", none, typeof(FTV.PopupPages.CustomAlertPageMobile), typeof(FTV.ViewModels.CustomAlertPageMobileViewModel)),
                ("CustomAlertPage", none, typeof(FTV.PopupPages.CustomAlertPage), typeof(FTV.ViewModels.CustomAlertPageViewModel)),
                ("NavigationPage/WalkthroughPageMobile", none, typeof(WalkthroughPageMobile), typeof(WalkthroughMobilePageViewModel)),
                ("OnboardingPage", none, typeof(OnboardingPage), typeof(OnboardingPageViewModel)),
                ("NavigationPage/LogPage", none, typeof(LogPage), typeof(LogPageViewModel)),
                ("NavigationPage/SystemSettingPage", none, typeof(SystemSettingPage), typeof(SystemSettingPageViewModel)),
                ("NavigationPage/ProjectSettingPage", none, typeof(ProjectSettingPage), typeof(ProjectSettingPageViewModel)),
                ("NotesMobilePage", new NavigationParameters { { "NotesPageInfo", new NotesPageInfo { Trace = trace } } },
                    typeof(FTV.PopupPages.NotesMobilePage), typeof(FTV.ViewModels.NotesMobilePageViewModel)),
                ("NavigationPage/CustomMenuPage", new NavigationParameters { { "MenuData", new List<MenuClass>() } },
                    typeof(CustomMenuPage), typeof(CustomMenuPageViewModel)),
                ("NavigationPage/WiFiSettingPage", none, typeof(WiFiSettingPage), typeof(WiFiSettingPageViewModel)),
                ("RemoteFilesPage", new NavigationParameters { { "RemoteData", new ObservableCollection<RemoteTraceInfo>() } },
                    typeof(RemoteFilesPage), typeof(RemoteFilesPageViewModel)),
                ("HelpSettingPage", none, typeof(HelpSettingPage), typeof(HelpSettingUWPPageViewModel)),
                ("ImportingViewPage", new NavigationParameters { { "TdrList", new ObservableCollection<RemoteTraceInfo>() } },
                    typeof(ImportingViewPage), typeof(ImportingViewPageViewModel)),
                ("SearchFilePage", none, typeof(SearchFilePage), typeof(SearchFilePageViewModel)),
                ("TraceInfoPage", none, typeof(FTV.PopupPages.TraceInfoPage), typeof(FTV.ViewModels.TraceInfoPageViewModel)),
            };
            foreach (var (name, parameters, pageType, viewModelType) in pages)
            {
                // The page is taken as soon as it is shown: ImportingViewPage closes itself once its (empty) import ends.
                var (result, page) = Phone.Run(async () => (await navigation.NavigateAsync(name, parameters), Phone.Popups.LastOrDefault()));
                Assert.True(result.Success, name + ": " + result.Exception);
                ShownWith(page, pageType, viewModelType);
            }

            // These two take their text in the constructor, so the app pushes them itself.
            ShownWith(Pushed(() => new ProgressBarPage("Connecting")), typeof(ProgressBarPage), typeof(ProgressBarPageViewModel));
            ShownWith(Pushed(() => new ImportMessagePage("Done", true, null, "Close", false, null, false)), typeof(ImportMessagePage), typeof(ImportMessagePageViewModel));
            Assert.Empty(Phone.Crashes);
        }

        static Page Pushed(Func<PopupPage> create) => Phone.Run(async () =>
        {
            await PopupNavigation.Instance.PushAsync(create());
            return Phone.Popups.LastOrDefault();
        });

        static void ShownWith(Page page, Type pageType, Type viewModelType)
        {
            Assert.IsType(pageType, page);
            Assert.IsType(viewModelType, Phone.Run(() => page.BindingContext));
            Phone.Run(() => Phone.Popups.Count > 0 ? PopupNavigation.Instance.PopAllAsync(false) : Task.CompletedTask);
        }
    }
}
