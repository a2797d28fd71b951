// Stand-in for Prism (Prism.Forms + Prism.Plugin.Popups): navigation by name/path, parameters, navigation callbacks, popup-aware service.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Mvvm;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Unity;
using Unity.Resolution;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        void Add(string key, object value);
        T GetValue<T>(string key);
        bool TryGetValue<T>(string key, out T value);
    }

    /// <summary>Ordered key/value list; keys are compared ordinally (case-sensitive).</summary>
    public class NavigationParameters : INavigationParameters
    {
        readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        /// <summary>default(T) when the key is missing.</summary>
        public T GetValue<T>(string key) => TryGetValue(key, out T value) ? value : default;

        /// <summary>A value of type T is returned as is, a convertible one is converted; an incompatible one throws InvalidCastException.</summary>
        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var entry in _entries)
            {
                if (!string.Equals(entry.Key, key, StringComparison.Ordinal))
                    continue;
                if (entry.Value is T typed)
                    value = typed;
                else if (entry.Value == null)
                    value = default;
                else
                    value = (T)Convert.ChangeType(entry.Value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
                return true;
            }
            value = default;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);
        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware { }

    public interface IInitialize
    {
        void Initialize(INavigationParameters parameters);
    }

    public interface INavigationResult
    {
        bool Success { get; }
        Exception Exception { get; }
    }

    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name);
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);
    }

    /// <summary>
    /// Navigates relative to the page it is bound to (the page whose view model received it), or to
    /// the visible page of Application.MainPage when unbound. A path starting with "/" replaces
    /// MainPage; "Flyout/NavigationPage/Page" nests each segment in the previous one.
    /// </summary>
    public class PageNavigationService : INavigationService
    {
        sealed class NavigationResult : INavigationResult
        {
            public bool Success { get; set; }
            public Exception Exception { get; set; }
        }

        readonly IUnityContainer _container;

        public PageNavigationService(IUnityContainer container)
        {
            _container = container;
        }

        internal Page Page { get; set; }

        public Task<INavigationResult> NavigateAsync(string name) => NavigateAsync(name, null);

        public async Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters)
        {
            try
            {
                parameters = parameters ?? new NavigationParameters();
                var absolute = name.StartsWith("/");
                var segments = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                var from = CurrentPage();
                var intoNavigationPage = !absolute && FindNavigationPage(from) != null;
                var created = new List<Page>();
                var target = CreateChain(segments, 0, created, intoNavigationPage);

                var viewModels = created.SelectMany(p => new object[] { p, p.BindingContext })
                    .Where(o => o != null).Distinct(ReferenceEqualityComparer.Instance).ToList();
                foreach (var initialize in viewModels.OfType<IInitialize>())
                    initialize.Initialize(parameters);

                await ShowAsync(from, target, absolute);

                if (from != null && !created.Contains(from))
                    foreach (var aware in new object[] { from, from.BindingContext }.Distinct().OfType<INavigatedAware>())
                        aware.OnNavigatedFrom(parameters);
                foreach (var aware in viewModels.OfType<INavigatedAware>())
                    aware.OnNavigatedTo(parameters);
                return new NavigationResult { Success = true };
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"NavigateAsync(\"{name}\") failed: {ex}");
                return new NavigationResult { Exception = ex };
            }
        }

        /// <summary>The page navigation starts from: the bound page, else the visible page of MainPage.</summary>
        protected virtual Page CurrentPage()
        {
            var page = Page ?? Application.Current?.MainPage;
            while (true)
            {
                if (page is FlyoutPage flyout && flyout.Detail != null)
                    page = flyout.Detail;
                else if (page is NavigationPage navigation && navigation.CurrentPage != null)
                    page = navigation.CurrentPage;
                else
                    return page;
            }
        }

        /// <summary>Shows the new page: as MainPage for an absolute path or a first page, else pushed from the current page.</summary>
        protected virtual async Task ShowAsync(Page from, Page target, bool absolute)
        {
            var navigationPage = FindNavigationPage(from);
            if (absolute || Application.Current.MainPage == null)
                Application.Current.MainPage = target;
            else if (navigationPage != null)
                await navigationPage.PushAsync(target);
            else
                await from.Navigation.PushModalAsync(target);
        }

        /// <summary>
        /// Creates the page of segments[index] and, nested in it, the rest: a NavigationPage gets the next
        /// page as its root, a FlyoutPage as its Detail. A NavigationPage segment in front of a popup, or
        /// in front of a page pushed onto an existing NavigationPage, is only a wrapper and is dropped.
        /// </summary>
        Page CreateChain(string[] segments, int index, List<Page> created, bool intoNavigationPage)
        {
            var name = segments[index];
            var last = index == segments.Length - 1;
            if (!last && typeof(NavigationPage).IsAssignableFrom(GetPageType(name)))
            {
                var child = CreateChain(segments, index + 1, created, false);
                if (child is PopupPage || (intoNavigationPage && index == 0))
                    return child;
                return Created(Create(name, new ParameterOverride("root", child)), created);
            }
            var page = Create(name);
            if (!last)
            {
                var child = CreateChain(segments, index + 1, created, false);
                if (page is FlyoutPage flyout)
                    flyout.Detail = child;
                else
                    throw new NotSupportedException($"'{name}' cannot hold the page '{segments[index + 1]}'.");
            }
            return Created(page, created);
        }

        /// <summary>Pages are listed innermost first: callbacks reach a nested page before its parent.</summary>
        static Page Created(Page page, List<Page> created)
        {
            created.Add(page);
            return page;
        }

        Page Create(string name, params ResolverOverride[] overrides)
        {
            GetPageType(name);
            var page = (Page)_container.Resolve(typeof(object), name, overrides);
            if (ViewModelLocator.GetAutowireViewModel(page) == null)
                ViewModelLocator.SetAutowireViewModel(page, true);
            return page;
        }

        Type GetPageType(string name)
        {
            var registration = _container.Registrations.LastOrDefault(r => r.RegisteredType == typeof(object) && r.Name == name);
            return registration?.MappedToType ?? throw new KeyNotFoundException($"No page is registered for navigation with the name '{name}'.");
        }

        static NavigationPage FindNavigationPage(Element page)
        {
            for (var element = page; element != null; element = element.Parent)
                if (element is NavigationPage navigation)
                    return navigation;
            return null;
        }
    }

    /// <summary>The navigation service that RegisterPopupNavigationService installs: popup pages go on the Rg popup stack.</summary>
    public class PopupPageNavigationService : PageNavigationService
    {
        readonly IPopupNavigation _popupNavigation;

        public PopupPageNavigationService(IUnityContainer container, IPopupNavigation popupNavigation) : base(container)
        {
            _popupNavigation = popupNavigation;
        }

        /// <summary>The top popup when one is open.</summary>
        protected override Page CurrentPage() => _popupNavigation.PopupStack.LastOrDefault() ?? base.CurrentPage();

        protected override Task ShowAsync(Page from, Page target, bool absolute)
            => target is PopupPage popup ? _popupNavigation.PushAsync(popup) : base.ShowAsync(from, target, absolute);
    }
}

namespace Prism.Plugin.Popups
{
    public static class PopupRegistrationExtensions
    {
        public static IContainerRegistry RegisterPopupNavigationService(this IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance(typeof(IPopupNavigation), PopupNavigation.Instance);
            return containerRegistry.Register(typeof(Prism.Navigation.INavigationService), typeof(Prism.Navigation.PopupPageNavigationService));
        }
    }
}
