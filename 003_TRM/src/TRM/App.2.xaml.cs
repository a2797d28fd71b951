using System;
using Prism;
using Prism.Ioc;
using Prism.Unity;
using TRM.ViewModels;
using TRM.Views;
using Xamarin.Essentials;
using TRM.Data;
using TRM.Services.Cyvaro;
using Common.Models.Cyvaro;

namespace TRM
{
    public partial class App : PrismApplication
    {
        /* 
         * The Xamarin Forms XAML Previewer in Visual Studio uses System.Activator.CreateInstance.
         * This imposes a limitation in which the App class must have a default constructor. 
         * App(IPlatformInitializer initializer = null) cannot be handled by the Activator.
         */
        public App() : this(null) { }

        /// <summary>
        /// Platform projects pass their initializer here to add platform-specific registrations;
        /// the default constructor passes null, meaning none.
        /// </summary>
        public App(IPlatformInitializer initializer) : base(initializer) { }

        #region Protected/Private Methods

        protected override void OnInitialized()
        {
            // Loads the resources in App.xaml before the first page is created, so pages can use
            // them.
            InitializeComponent();

            // Prism calls this after RegisterTypes, so the name already resolves. It must match
            // the name registered for the view, which by default is the class name.
            NavigationService.NavigateAsync("SplashScreenView");
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Bind the database services and pass it to your views and view models through Dependency Injection. 
            // View/Page Backward Dependency Injection
            containerRegistry.RegisterSingleton<IDatabaseService, DatabaseService>();
            // One shared instance per service for the app's lifetime; every view model that asks
            // for one gets the same object.
            containerRegistry.RegisterSingleton<IBluetoothService, BluetoothService>();
            // Registered by concrete class, so consumers must request Setting itself, not an
            // interface.
            containerRegistry.RegisterSingleton<Setting, Setting>();
            containerRegistry.RegisterSingleton<IUploadCompService, UploadCompService>();

            // View Forward Navigation Service
            containerRegistry.RegisterForNavigation<NavigationPage>();
            // Renaming this view class changes its navigation name and breaks the startup
            // navigation in OnInitialized.
            containerRegistry.RegisterForNavigation<SplashScreenView, SplashScreenViewModel>();
            containerRegistry.RegisterForNavigation<AuthView, AuthViewModel>();
            containerRegistry.RegisterForNavigation<ScanningView, ScanningViewModel>();
            containerRegistry.RegisterForNavigation<DetailsView, DetailsViewModel>();
            containerRegistry.RegisterForNavigation<CalibrationView, CalibrationViewModel>();
            containerRegistry.RegisterForNavigation<ManualView, ManualViewModel>();
            containerRegistry.RegisterForNavigation<SettingView, SettingViewModel>();
            containerRegistry.RegisterForNavigation<MachineSettingView, MachineSettingViewModel>();
            containerRegistry.RegisterForNavigation<ConceptDetailsView, ConceptDetailsViewModel>();
            containerRegistry.RegisterForNavigation<BluetoothConnectView, BluetoothConnectViewModel>();
            containerRegistry.RegisterForNavigation<ProfileView, ProfileViewModel>();
            containerRegistry.RegisterForNavigation<ConnectionConceptView, ConnectionConceptViewModel>();
            containerRegistry.RegisterForNavigation<CurveListView, CurveListView>();
            containerRegistry.RegisterForNavigation<CurveView, CurveViewModel>();
            containerRegistry.RegisterForNavigation<InfoView, InfoViewModel>();

            containerRegistry.RegisterForNavigation<AnalogueDigitalView, AnalogueDigitalVieWModel>();
        }

        #endregion
    }
}
