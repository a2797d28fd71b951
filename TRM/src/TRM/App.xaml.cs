/*
 * Bootstraps a Prism trace viewer app. An optional project file passed to the constructor is kept
 * in a static field so that OnInitialized, which the base constructor calls, can read it. On
 * startup the app creates the log table and trims it to the five newest rows. It then navigates to
 * the main page, handing over the project file on mobile when one was given. On platforms other
 * than UWP and macOS it also clears the cache folder. Last, it records an "App Launched" log
 * entry. RegisterTypes maps the pages and dialogs that navigation resolves by name, and
 * DisplayTrace later feeds trace JSON into the main page's view model.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Fenberio.TraceViewer.DbModels;
using Fenberio.TraceViewer.Interfaces;
using Fenberio.TraceViewer.Utilities;
using Prism;
using Prism.Ioc;
using Prism.Plugin.Popups;
using Prism.Unity;
using TRM.Models;
using TRM.Pages;
using TRM.PopupPages;
using TRM.Utilities;
using TRM.ViewModels;
using Xamarin.Forms;

namespace TRM
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Static because Keep assigns it in the base-call argument, before the instance exists;
        /// null when no project file was supplied.
        /// </summary>
        private static ProjectFileInfo Info;

        public App() : this(null) { }

        /// <summary>
        /// info is optional. OnInitialized runs inside the base constructor, so info is stored
        /// before the base call.
        /// </summary>
        public App(IPlatformInitializer initializer, ProjectFileInfo info = null) : base(Keep(info, initializer))
        {
        }

        /// <summary>
        /// Evaluated as the base constructor's argument, so Info is set before that constructor
        /// runs OnInitialized; the initializer is returned unchanged.
        /// </summary>
        static IPlatformInitializer Keep(ProjectFileInfo info, IPlatformInitializer initializer)
        {
            Info = info;
            return initializer;
        }

        /// <summary>
        /// Being async void, this returns to the base constructor at the first awaited navigation;
        /// the cache cleanup and launch log run only after that navigation completes.
        /// </summary>
        protected override async void OnInitialized()
        {
            InitializeComponent();

            // Resets the "Vp" preference to an empty string on every launch.
            Xamarin.Essentials.Preferences.Set("Vp", string.Empty);

            // The connection is disposed when the using block ends.
            using (var db = DependencyService.Get<ISqlite>().GetConnection())
            {
                db.CreateTable<LogModel>();

                // CreateTable comes first so this DELETE has a table on first run. It keeps only
                // the five highest LogId rows, so with LogIds 1 to 8 it deletes rows 1, 2 and 3.
                db.Query<LogModel>(
                    "DELETE FROM LogModel WHERE LogId NOT IN ( SELECT LogId FROM ( SELECT LogId FROM LogModel ORDER BY LogId DESC LIMIT 5 ))");
            }

            var logModel = new LogDataModel();
            logModel.LogTitle = "App Status";
            logModel.LogDate = DateTime.Now;
            var logs = new List<Logs>();

            // UWP and macOS use a relative path to a plain navigation stack, without the Info
            // parameter or cache cleanup. Other platforms use an absolute path beginning with "/",
            // which resets the stack under the mobile shell.
            if (Device.RuntimePlatform == "UWP" || Device.RuntimePlatform == "macOS")
            {
                await NavigationService.NavigateAsync("NavigationPage/MainPage");
            }
            else
            {
                if(Info == null)
                {
                    await NavigationService.NavigateAsync("/ShellPageMobile/NavigationPage/MainPage");
                }
                else
                {
                    // Passes the stored project file under the key "Info".
                    await NavigationService.NavigateAsync("/ShellPageMobile/NavigationPage/MainPage", new Prism.Navigation.NavigationParameters { { "Info", Info } });
                }

                //delete all file in app cache folder 
                FileUtil.DeleteCacheFile();
            }

            logs.Add(new Logs { Key = "Status:", Value = "App Launched", StatusId = 200 });
            logModel.Logs = logs;
            LogUtil.AddLog(logModel);

        }

        /// <summary>
        /// Does nothing unless the shell shows a MainPageViewModel. If it does, info must not be
        /// null.
        /// </summary>
        public void DisplayTrace(ProjectFileInfo info)
        {
            // Walks FlyoutPage, then its Detail NavigationPage, then the root page's binding
            // context; a wrong type at the first two steps yields null and nothing runs.
            var vm = ((MainPage as FlyoutPage)?.Detail as NavigationPage)?.RootPage.BindingContext as MainPageViewModel;

            if (vm != null)
            {
                // Wraps the project file's JSON as a TraceFileInfo and runs the view model's load
                // command with it.
                vm.LoadTraceCommand.Execute(new Fenberio.TraceViewer.Models.TraceFileInfo { TraceJson = info.Json });
            }
        }

        /// <summary>
        /// The names registered for navigation are the URI segments used in OnInitialized.
        /// RegisterDialog pairs each view with its view model for Prism's dialog service, and popup
        /// navigation is registered alongside.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterPopupNavigationService();

            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<MainPage, MainPageViewModel>();
            containerRegistry.RegisterForNavigation<ShellPageMobile, ShellPageMobileViewModel>();           

            containerRegistry.RegisterForNavigation<TRM.PopupPages.FilesPage, FilesPageViewModel>();


            containerRegistry.RegisterDialog<Fenberio.TraceViewer.ContentViews.TracesListPage, Fenberio.TraceViewer.ViewModels.TracesListPageViewModel>();
            containerRegistry.RegisterDialog<TRM.ContentViews.CalloutView, CalloutViewModel>();
            containerRegistry.RegisterDialog<Fenberio.TraceViewer.PopupPages.CustomFilterPage, Fenberio.TraceViewer.ViewModels.CustomFilterPageViewModel>();
            containerRegistry.RegisterDialog<Fenberio.TraceViewer.PopupPages.CustomAlertPageMobile, Fenberio.TraceViewer.ViewModels.CustomAlertPageMobileViewModel>();
            containerRegistry.RegisterDialog<Fenberio.TraceViewer.PopupPages.CustomAlertPage, Fenberio.TraceViewer.ViewModels.CustomAlertPageViewModel>();

            containerRegistry.RegisterDialog<WalkthroughPageMobile, WalkthroughMobilePageViewModel>();
            containerRegistry.RegisterDialog<OnboardingPage, OnboardingPageViewModel>();
            containerRegistry.RegisterDialog<LogPage, LogPageViewModel>();

            containerRegistry.RegisterDialog<SystemSettingPage, SystemSettingPageViewModel>();
            containerRegistry.RegisterDialog<ProjectSettingPage, ProjectSettingPageViewModel>();
            containerRegistry.RegisterDialog<Fenberio.TraceViewer.PopupPages.NotesMobilePage, Fenberio.TraceViewer.ViewModels.NotesMobilePageViewModel>();
            containerRegistry.RegisterDialog<CustomMenuPage, CustomMenuPageViewModel>();
            containerRegistry.RegisterDialog<WiFiSettingPage, WiFiSettingPageViewModel>();
            containerRegistry.RegisterDialog<RemoteFilesPage, RemoteFilesPageViewModel>();
            containerRegistry.RegisterDialog<ProgressBarPage, ProgressBarPageViewModel>();

            containerRegistry.RegisterDialog<HelpSettingPage, HelpSettingUWPPageViewModel>();
            containerRegistry.RegisterDialog<ImportingViewPage, ImportingViewPageViewModel>();
            containerRegistry.RegisterDialog<ImportMessagePage, ImportMessagePageViewModel>();
            containerRegistry.RegisterDialog<SearchFilePage, SearchFilePageViewModel>();
            containerRegistry.RegisterDialog<Fenberio.TraceViewer.PopupPages.TraceInfoPage, Fenberio.TraceViewer.ViewModels.TraceInfoPageViewModel>();
        }
    }
}
