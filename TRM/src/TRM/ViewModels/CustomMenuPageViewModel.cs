/*
 * Fills a menu page from navigation parameters and sizes its grid by whether any traces exist.
 * Initialize copies the List<MenuClass> passed under the key "MenuData" into an observable
 * collection. Setting MenuData also raises change notices for the span and the height, so the
 * bound view reads both again from the current trace count.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Fenberio.TraceViewer.Models;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace TRM.ViewModels
{
    public class CustomMenuPageViewModel : BindableBase, IInitialize
    {
        #region Fields...
        private ObservableCollection<MenuClass> _MenuData;
        #endregion

        #region Properties...
        public ObservableCollection<MenuClass> MenuData
        {
            get => _MenuData;
            set
            {
                _MenuData = value;
                RaisePropertyChanged(nameof(MenuData));
                RaisePropertyChanged(nameof(GridItemSpan));
                RaisePropertyChanged(nameof(CollectionViewHeightRequest));
            }
        }
        public int GridItemSpan => TraceManager.Current.Traces.Count > 0 ? 3 : 2;
        public int CollectionViewHeightRequest
        {
            get
            {
                var count = TraceManager.Current.Traces?.Count;
                // With traces, the height doubles: iOS gives 262 instead of 131, and other
                // platforms give 232 instead of 116.
                if (Device.RuntimePlatform is "iOS")
                    return count > 0 ? 262 : 131;
                else
                    return count > 0 ? 232 : 116;
            }
        }
        #endregion

        #region Methods...
        public void Initialize(INavigationParameters parameters)
        {
            MenuData = new ObservableCollection<MenuClass>(parameters.GetValue<List<MenuClass>>(nameof(MenuData)));
        }
        #endregion
    }
}
