/*
 * Holds one tip callout's text and arrow placement, and keeps its on/off state in
 * Xamarin.Essentials Preferences rather than in a field. Each instance joins a static list and
 * subscribes to CalloutEnableEvent in its constructor. SetIsEnabled stores the flag and can
 * publish that event. Every instance applies only events not raised by a callout, so a settings
 * switch turns all tips on or off together.
 */
using Prism.Events;
using Prism.Mvvm;
using System.Collections.Generic;
using Xamarin.Essentials;
using TRM.Events;

namespace TRM.ViewModels
{
    public class CalloutViewModel : BindableBase
    {
        #region Fields...
        private readonly IEventAggregator _EventAggregator;
        private string _Title = string.Empty;
        private string _Detail = string.Empty;
        private bool _IsArrowUpperLeft;
        private bool _IsArrowLowerLeft;
        private static List<CalloutViewModel> _AllCallouts = new List<CalloutViewModel>();
        #endregion
        
        #region Properties...
        public static int EnabledCount
        {
            get
            {
                var c = 0;
                foreach(var i in _AllCallouts)
                    if (i.IsEnabled)
                        c += 1;
                return c;
            }
        }
        /// <summary>
        /// True when at least one registered callout is enabled; for example, one enabled out of
        /// three gives a count of 1 and so true.
        /// </summary>
        public static bool AllTipsEnabled => EnabledCount > 0;
        public string Title { get => _Title; set => SetProperty(ref _Title, value); }
        public string Detail { get => _Detail; set => SetProperty(ref _Detail, value); }
        public bool IsArrowUpperLeft { get => _IsArrowUpperLeft; set => SetProperty(ref _IsArrowUpperLeft, value); }
        public bool IsArrowLowerLeft { get => _IsArrowLowerLeft; set => SetProperty(ref _IsArrowLowerLeft, value); }

        public bool IsEnabled
        {
            // The key joins the class name and Title, so callouts with equal titles share one
            // setting, and a key never saved counts as enabled; set Title before using this.
            get => Preferences.Get($"{nameof(CalloutViewModel)}:{Title}", true);
        }
        #endregion

        #region Constructor...
        public CalloutViewModel(IEventAggregator eventAggregator)
        {
            _EventAggregator = eventAggregator;

            // Subscribing lets the system settings' switch turn all tips on or off together.
            _AllCallouts.Add(this);
            _EventAggregator.GetEvent<CalloutEnableEvent>().Subscribe(CalloutEnable);
        }
        #endregion

        #region Methods...
        public void SetIsEnabled(bool enabled, bool publishEvent)
        {
            Preferences.Set($"{nameof(CalloutViewModel)}:{Title}", enabled);
            RaisePropertyChanged(nameof(IsEnabled));

            // Published events carry FromCallout, so other instances ignore them; events from
            // elsewhere reach CalloutEnable with publishEvent false, so nothing is published
            // again.
            if (publishEvent)
                _EventAggregator.GetEvent<CalloutEnableEvent>().Publish(new CalloutEnableEventData() { Enable = enabled, FromCallout = true });
        }
        #endregion

        #region Event Handlers...
        private void CalloutEnable(CalloutEnableEventData data)
        {
            if (!data.FromCallout)
                SetIsEnabled(data.Enable, false);
        }
        #endregion
    }
}
