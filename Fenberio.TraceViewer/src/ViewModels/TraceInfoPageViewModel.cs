/*
 * Drives a popup that shows one trace's information and lets the user shift that trace in time,
 * either with left/right step buttons or by typing a value. The trace comes from
 * TraceManager.Current.InfoTrace and is cached on first read. Every change writes
 * TheTranslationTime and raises its change on the shared trace; button presses and focus loss also
 * publish a TraceChangedEvent with a null trace so views redraw. Typed text is filtered and
 * validated on every keystroke, coloured when out of range, and clamped to the TraceManager limits
 * when the entry loses focus.
 */
using Prism.Mvvm;
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Fenberio.TraceViewer.Events;
using Prism.Events;
using Fenberio.TraceViewer.Utilities;
using Fenberio.TraceViewer.Models;
using Prism.Navigation;

namespace Fenberio.TraceViewer.ViewModels
{
    public class TraceInfoPageViewModel : BindableBase
    {
        private readonly IEventAggregator _EventAggregator;
        private readonly INavigationService _NavigationService;
        public TraceInfoPageViewModel(IEventAggregator eventAggregator, INavigationService navigationService)
        {
            _EventAggregator = eventAggregator;
            _NavigationService = navigationService;
            // keepSubscriberReferenceAlive is false, so the aggregator keeps only a weak reference
            // and the subscription lapses once this view model is collected.
            _EventAggregator.GetEvent<TraceChangedEvent>().Subscribe(TraceChanged, ThreadOption.UIThread, false);

            CloseInfoTraceCommand = new Command(CloseInfoTrace);
            AdjustTraceLeftCommand = new Command(AdjustTraceLeft);
            AdjustTraceRightCommand = new Command(AdjustTraceRight);
            GoToNotesCommand = new Command(GoToNotes);
            // Reading InfoTrace here triggers its lazy load from TraceManager, so the text starts
            // as the shared trace's current offset with two decimals.
            InfoTraceTranslationTime = InfoTrace.TheTranslationTime.ToString("0.00");
        }

        public ICommand CloseInfoTraceCommand { get; private set; }
        public ICommand AdjustTraceLeftCommand { get; private set; }
        public ICommand AdjustTraceRightCommand { get; private set; }
        public ICommand GoToNotesCommand { get; private set; }

        /// <summary>
        /// These layout values depend on the static IsTraceListExpanded but raise no notifications,
        /// so they take effect when the page binds. For example, a collapsed list gives a popup 600
        /// wide by 196 high, and an expanded list gives 500 by 300.
        /// </summary>
        public int InfoPopupHeight => !TraceManager.IsTraceListExpanded ? 196 : 300;

        public int InfoPopupWidth => !TraceManager.IsTraceListExpanded ? 600 : 500;

        public Thickness TraceInfoMargin => !TraceManager.IsTraceListExpanded ? new Thickness(0, 0, 40, 15) : new Thickness(0, 0, 80, 15);

        private TdrTrace _InfoTrace;
        /// <summary>
        /// Adopts TraceManager's info trace lazily on first get, and retries on the next get if
        /// TraceManager returned null. The setter pushes the value back into TraceManager so both
        /// keep pointing at the same trace.
        /// </summary>
        public TdrTrace InfoTrace
        {
            get
            {
                if (_InfoTrace == null)
                {
                    _InfoTrace = TraceManager.Current.InfoTrace;
                }
                
                return _InfoTrace;
            }
            set
            {
                SetProperty(ref _InfoTrace, value);
                TraceManager.Current.InfoTrace = _InfoTrace;
            }
        }

        private string _InfoTraceTranslationTime;
        public string InfoTraceTranslationTime 
        { 
            get
            {
                return _InfoTraceTranslationTime;
            }
            set
            {
                _InfoTraceTranslationTime = value;
                RaisePropertyChanged(nameof(InfoTraceTranslationTime));
            } 
        }

        public LayoutOptions InfoPopupVerticalOptions
        {
            get
            {
                if(!TraceManager.IsTraceListExpanded)
                {
                    return LayoutOptions.EndAndExpand;
                }
                else
                {
                    return LayoutOptions.CenterAndExpand;
                }
            }
        }

        public LayoutOptions InfoPopupHorizontalOptions
        {
            get
            {
                return LayoutOptions.EndAndExpand;
            }
        }

        private string _LastFocusedEntryValue;
        public string LastFocusedEntryValue 
        { 
          get
          {
              return _LastFocusedEntryValue;
          }
          set
          {
              _LastFocusedEntryValue = value;
              RaisePropertyChanged(nameof(LastFocusedEntryValue));
          }
        }

        private Color _TimeBackgroundColor;
        public Color TimeBackgroundColor 
        {
          get
          {
              return _TimeBackgroundColor;
          }
          set
          {
              _TimeBackgroundColor = value;
              RaisePropertyChanged(nameof(TimeBackgroundColor));
          }
        }

        private Color _AdjustFrameBorderColor;
        public Color AdjustFrameBorderColor
        {
            get
            {
                return _AdjustFrameBorderColor;
            }
            set
            {
                _AdjustFrameBorderColor = value;
                RaisePropertyChanged(nameof(AdjustFrameBorderColor));
            }
        }

        private Color _AdjustTextColor;
        public Color AdjustTextColor
        {
            get
            {
                return _AdjustTextColor;
            }
            set
            {
                _AdjustTextColor = value;
                RaisePropertyChanged(nameof(AdjustTextColor));
            }
        }

        public string AddOrEditNotesText
        {
            get
            {
                // Reads the inner trace's notes; the label is refreshed through TraceChanged, for
                // example after the notes page saves and publishes an update.
                return string.IsNullOrWhiteSpace(InfoTrace?.Trace.Notes) ? "ADD NOTES" : "EDIT NOTES";
            }
        }

        private void TraceChanged(TraceChangedEventData data)
        {
            RaisePropertyChanged(nameof(AddOrEditNotesText));
        }

        /// <summary>
        /// The NotesPageInfo key must match the name NotesMobilePageViewModel.Initialize reads.
        /// Navigation is skipped when PageUtil.CanPopupPageOpen returns false.
        /// </summary>
        private async void GoToNotes()
        {
            var notesPageInfo = new NotesPageInfo { Trace = InfoTrace };

            if (PageUtil.CanPopupPageOpen("NotesMobilePage"))
            {
                await _NavigationService.NavigateAsync("NotesMobilePage", new NavigationParameters { { "NotesPageInfo", notesPageInfo } });
            }
        }

        /// <summary>
        /// Steps the offset down by TimeAdjustIncrement but not below MinTimeAdjust, so a step that
        /// would cross the limit lands exactly on it. The text, the model, the property-changed
        /// notification and the redraw event are updated in that order.
        /// </summary>
        private void AdjustTraceLeft()
        {
            double newValue = InfoTrace.TheTranslationTime - TraceManager.TimeAdjustIncrement;
            if (newValue < TraceManager.MinTimeAdjust)
            {
                newValue = TraceManager.MinTimeAdjust;
            }
            InfoTraceTranslationTime = TraceUtil.FormatTime(newValue);
            InfoTrace.TheTranslationTime = newValue;
            TraceManager.Current.InfoTrace.TriggerPropertyChanged(nameof(InfoTrace.TheTranslationTime));
            UpdateTraces();
        }

        /// <summary>
        /// Mirror of AdjustTraceLeft, capped at MaxTimeAdjust.
        /// </summary>
        private void AdjustTraceRight()
        {
            double newValue = InfoTrace.TheTranslationTime + TraceManager.TimeAdjustIncrement;
            if (newValue > TraceManager.MaxTimeAdjust)
            {
                newValue = TraceManager.MaxTimeAdjust;
            }
            InfoTraceTranslationTime = TraceUtil.FormatTime(newValue);
            InfoTrace.TheTranslationTime = newValue;
            TraceManager.Current.InfoTrace.TriggerPropertyChanged(nameof(InfoTrace.TheTranslationTime));
            UpdateTraces();
        }

        /// <summary>
        /// The Any() guard makes closing a no-op when no popup is on the stack.
        /// </summary>
        private async void CloseInfoTrace()
        {
            if(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Any())
            {
                await Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(Xamarin.Forms.Application.Current.MainPage.Navigation);
            }
        }

        private void UpdateTraces()
        {
            // GraphPageViewModel sets NeedsRedraw for any TraceChangedEvent whatever its payload,
            // and this view model also receives the event and refreshes the notes label.
            var data = new TraceChangedEventData { Trace = null };
            _EventAggregator.GetEvent<TraceChangedEvent>().Publish(data);
        }

        public void TimeFocused()
        {
            // Stores the unformatted value, unlike the two-decimal text shown in the entry.
            LastFocusedEntryValue = InfoTrace.TheTranslationTime.ToString();
        }

        public void TimeUnfocused()
        {
            // Runs on focus loss and clamps a parsed value into the range MinTimeAdjust to
            // MaxTimeAdjust.
            if(double.TryParse( InfoTraceTranslationTime, out double number) )
            {
                if (number < TraceManager.MinTimeAdjust)
                {
                    number = TraceManager.MinTimeAdjust;
                }
                else if (number > TraceManager.MaxTimeAdjust)
                {
                    number = TraceManager.MaxTimeAdjust;
                }

                InfoTraceTranslationTime = TraceUtil.FormatTime(number);
                // Parsing the formatted text back keeps the model equal to what the entry shows
                // rather than the raw typed number.
                InfoTrace.TheTranslationTime = double.Parse(InfoTraceTranslationTime);
                TraceManager.Current.InfoTrace.TriggerPropertyChanged(nameof(InfoTrace.TheTranslationTime));
                TimeBackgroundColor = Color.White;

                UpdateTraces();
            }
            else
            {
                // Unlike the valid branch, this does not reset the background colour.
                InfoTraceTranslationTime = TraceManager.ZeroTime.ToString("0.00");
                InfoTrace.TheTranslationTime = double.Parse(InfoTraceTranslationTime);
                TraceManager.Current.InfoTrace.TriggerPropertyChanged(nameof(InfoTrace.TheTranslationTime));
                UpdateTraces();
            }
        }

        /// <summary>
        /// Called as the entry text changes. It sanitises InfoTraceTranslationTime, then applies
        /// any parseable value to the trace immediately without clamping, only colouring
        /// out-of-range input; clamping is left to TimeUnfocused.
        /// </summary>
        public void OnTimeTextChanging(string oldTextValue, string newTextValue)
        {
            // remove any invalid characters
            InfoTraceTranslationTime = new string(InfoTraceTranslationTime.Where(x => x == '-' || x == '.' || char.IsDigit(x)).ToArray());

            // limit decimals and negative signs
            if (InfoTraceTranslationTime.Where(x => x == '-').Count() > 1 || InfoTraceTranslationTime.Where(x => x == '.').Count() > 1)
            {
                // removes the last character.
                InfoTraceTranslationTime = InfoTraceTranslationTime.Substring(0, InfoTraceTranslationTime.Length - 1);
            }

            // This checks the raw new text, so after a blank entry the filtered text stays as it
            // is and only the background resets.
            if (string.IsNullOrWhiteSpace(newTextValue))
            {
                TimeBackgroundColor = Color.White;
                return;
            }
            else
            {
                //Check for valid parse entries
                if (InfoTraceTranslationTime.Length == 2)
                {
                    // Partial inputs that cannot parse yet are kept as typed: "-." here, and "-"
                    // or "." below. Everything else must parse or is replaced by the old text; for
                    // example, "1-2" reverts, and typing "abc" filters to an empty string that
                    // also reverts.
                    if (InfoTraceTranslationTime != "-.")
                    {
                        InfoTraceTranslationTime = RestoreTime(InfoTraceTranslationTime, oldTextValue);
                    }
                }
                else if (InfoTraceTranslationTime.Length == 1)
                {
                    if (InfoTraceTranslationTime != "-" && InfoTraceTranslationTime != ".")
                    {
                        InfoTraceTranslationTime = RestoreTime(InfoTraceTranslationTime, oldTextValue);
                    }
                }
                else
                {
                    InfoTraceTranslationTime = RestoreTime(InfoTraceTranslationTime, oldTextValue);
                }

                // A kept partial such as "-" fails this parse and leaves the trace untouched.
                if (double.TryParse(InfoTraceTranslationTime, out double result))
                {
                    InfoTrace.TheTranslationTime = result;
                    TraceManager.Current.InfoTrace.TriggerPropertyChanged(nameof(InfoTrace.TheTranslationTime));

                    if (InfoTrace.TheTranslationTime < TraceManager.MinTimeAdjust || InfoTrace.TheTranslationTime > TraceManager.MaxTimeAdjust)
                    {
                        // Out-of-range values are flagged through the frame and text colours on
                        // most platforms but through the entry background on UWP; the else branch
                        // restores the normal colours in the same way.
                        if (Xamarin.Forms.Device.RuntimePlatform != Xamarin.Forms.Device.UWP)
                        {
                            AdjustFrameBorderColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
                            AdjustTextColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
                        }
                        else
                        {
                            TimeBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["UwpInvalidColor"];
                        }
                    }
                    else
                    {
                        if (Xamarin.Forms.Device.RuntimePlatform != Xamarin.Forms.Device.UWP)
                        {
                            AdjustFrameBorderColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryBlack"];
                            AdjustTextColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryBlack"];
                        }
                        else
                        {
                            TimeBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryWhite"];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps a parseable candidate as it is; otherwise falls back to the previous text with
        /// spaces stripped.
        /// </summary>
        private string RestoreTime(string time, string PreviousTimeValue)
        {
            if (double.TryParse(time, out double result))
            {
                return time;

            }
            else
            {
                return PreviousTimeValue.Replace(" ", string.Empty);
            }
        }
    }
}
