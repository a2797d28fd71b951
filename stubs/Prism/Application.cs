// Stand-in for Prism (Prism.Core / Prism.Forms / Prism.Unity.Forms): IPlatformInitializer, IContainerRegistry + registrations, PrismApplication on Unity.
using System;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Unity;
using Unity.Lifetime;
using Unity.Resolution;
using Xamarin.Forms;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }
}

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);
        IContainerRegistry Register(Type from, Type to);
        IContainerRegistry Register(Type from, Type to, string name);
    }

    public static class IContainerRegistryExtensions
    {
        /// <summary>Makes TView openable by NavigateAsync under its class name (or the given name).</summary>
        public static void RegisterForNavigation<TView>(this IContainerRegistry containerRegistry, string name = null) where TView : Page
            => containerRegistry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);

        /// <summary>As RegisterForNavigation&lt;TView&gt;, and TViewModel becomes the view model autowired to TView.</summary>
        public static void RegisterForNavigation<TView, TViewModel>(this IContainerRegistry containerRegistry, string name = null) where TView : Page
        {
            ViewModelLocator.Register(typeof(TView), typeof(TViewModel));
            containerRegistry.RegisterForNavigation<TView>(name);
        }

        /// <summary>Registers TView under its class name (NavigateAsync can open it) with TViewModel as its autowired view model.</summary>
        public static void RegisterDialog<TView, TViewModel>(this IContainerRegistry containerRegistry, string name = null) where TView : VisualElement
        {
            ViewModelLocator.Register(typeof(TView), typeof(TViewModel));
            containerRegistry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);
        }
    }

    sealed class UnityContainerRegistry : IContainerRegistry
    {
        readonly IUnityContainer _container;

        public UnityContainerRegistry(IUnityContainer container) => _container = container;

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            _container.RegisterInstance(type, instance);
            return this;
        }

        public IContainerRegistry Register(Type from, Type to)
        {
            _container.RegisterType(from, to);
            return this;
        }

        public IContainerRegistry Register(Type from, Type to, string name)
        {
            _container.RegisterType(from, to, name);
            return this;
        }
    }
}

namespace Prism.Unity
{
    /// <summary>
    /// Builds the Unity container and runs the whole start-up from the constructor: Prism services,
    /// the platform's RegisterTypes, the app's RegisterTypes, then OnInitialized.
    /// </summary>
    public abstract class PrismApplication : Application
    {
        protected INavigationService NavigationService { get; set; }

        protected PrismApplication(IPlatformInitializer platformInitializer = null)
        {
            IUnityContainer container = new UnityContainer();
            container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            container.RegisterType<INavigationService, PageNavigationService>();
            // A view model gets a navigation service bound to its page (unbound for a view that is not a page).
            ViewModelLocator.ViewModelFactory = (view, viewModelType) =>
                container.Resolve(viewModelType, new DependencyOverride(typeof(INavigationService), CreateNavigationService(container, view as Page)));

            var registry = new UnityContainerRegistry(container);
            platformInitializer?.RegisterTypes(registry);
            RegisterTypes(registry);

            NavigationService = CreateNavigationService(container, null);
            OnInitialized();
        }

        static INavigationService CreateNavigationService(IUnityContainer container, Page page)
        {
            var service = container.Resolve<INavigationService>();
            if (service is PageNavigationService pageService)
                pageService.Page = page;
            return service;
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}
