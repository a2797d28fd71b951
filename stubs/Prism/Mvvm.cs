// Stand-in for Prism (Prism.Core / Prism.Forms): BindableBase, ViewModelLocator (XAML autowiring) and the prismlibrary xmlns.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Mvvm")]

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Stores the value and raises PropertyChanged only when it differs from the stored one.</summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Setting AutowireViewModel to true makes the view model of the view (registered pair, else the
    /// ".Views." → ".ViewModels." + "ViewModel" naming rule) and sets it as BindingContext at once.
    /// </summary>
    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty = BindableProperty.CreateAttached(
            "AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null, propertyChanged: OnAutowireViewModelChanged);

        static readonly Dictionary<Type, Type> _viewModels = new Dictionary<Type, Type>();

        /// <summary>Builds a view model for a view; set by PrismApplication to resolve through the container.</summary>
        internal static Func<BindableObject, Type, object> ViewModelFactory;

        public static bool? GetAutowireViewModel(BindableObject bindable) => (bool?)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool? value) => bindable.SetValue(AutowireViewModelProperty, value);

        internal static void Register(Type viewType, Type viewModelType)
        {
            lock (_viewModels)
                _viewModels[viewType] = viewModelType;
        }

        static void OnAutowireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if ((bool?)newValue != true)
                return;
            var viewModelType = GetViewModelType(bindable.GetType());
            if (viewModelType == null)
                return;
            bindable.BindingContext = ViewModelFactory != null
                ? ViewModelFactory(bindable, viewModelType)
                : Activator.CreateInstance(viewModelType);
        }

        static Type GetViewModelType(Type viewType)
        {
            lock (_viewModels)
                if (_viewModels.TryGetValue(viewType, out var registered))
                    return registered;
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            var suffix = name.EndsWith("View") ? "Model" : "ViewModel";
            return viewType.Assembly.GetType(name + suffix);
        }
    }
}
