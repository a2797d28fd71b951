/*
 * Backs the trace list page. It loads trace files into the shared TraceManager, routes selection,
 * change and Vp requests through the Prism event aggregator, and opens popups for errors, event
 * options and trace info. Event handlers do not redraw anything themselves; they set flags that a
 * 400 ms timer started in the constructor polls, so several changes between ticks collapse into
 * one refresh. Most state lives in TraceManager, in its static values and its Current instance,
 * which this view model reads and writes directly. Each load attempt ends by writing one log
 * record through LogUtil, successful or not.
 */
using Fenberio.TraceViewer.Models;
using Fenberio.TraceViewer.PopupPages;
using Fenberio.TraceViewer.Utilities;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Collections.Generic;
using Fenberio.TraceViewer.Events;
using Common.DependencyServiceInterfaces;
using Rg.Plugins.Popup.Extensions;
using Fenberio.TraceViewer.DbModels;
using Newtonsoft.Json;
using Common.Localizations;
using Fenberio.TraceViewer.Interfaces;
using Xamarin.Forms.PlatformConfiguration;

namespace Fenberio.TraceViewer.ViewModels
{
	public class TracesListPageViewModel : BindableBase
	{
		public DelegateCommand<TraceFileInfo> LoadTraceCommand { get; private set; }
		public DelegateCommand<TraceChangedEventData> TraceChangedCommand { get; private set; }
		public DelegateCommand<TraceEventChangedEventData> TraceEventChangedCommand { get; private set; }
		public DelegateCommand<TraceSelectedEventData> TraceSelectedCommand { get; private set; }
		public DelegateCommand<VpChangeRequestEventData> VpChangeRequestCommand { get; private set; }

		public ICommand EventsMoreCommand { get; private set; }
		public ICommand TraceSelectCommand { get; private set; }
		public ICommand TraceInfoCommand { get; private set; }
		readonly IEventAggregator _EventAggregator;
		readonly INavigationService _NavigationService;
		/// <summary>
		/// Dirty flag polled by the timer. Any trace, event, unit or manager change sets it, and
		/// the timer clears it after pushing the refresh.
		/// </summary>
		bool _TracesNeedToBeUpdated { get; set; }

		/// <summary>
		/// Set when a trace is adjusted. It makes the next timer tick notify the info trace's
		/// TheTranslationTime.
		/// </summary>
		public bool TranslationTimeNeedsToBeUpdated { get; set; }

		private bool _ShowSelectAll;
		/// <summary>
		/// Starts true, so the list begins with all traces shown.
		/// </summary>
		bool _AllTracesVisible = true;

		public TracesListPageViewModel(IEventAggregator eventAggregator, INavigationService navigationService)
		{
			_EventAggregator = eventAggregator;
			_NavigationService = navigationService; 
			// This view model also publishes TraceManagerChangedEvent, TraceSelectedEvent and
			// TraceChangedEvent itself, so its own handlers run on those publishes too.
			_EventAggregator.GetEvent<TraceChangedEvent>().Subscribe(TraceChangedEventHandler);
			_EventAggregator.GetEvent<TraceManagerChangedEvent>().Subscribe(TraceManagerChangedEventHandler);
			_EventAggregator.GetEvent<UnitsChangedEvent>().Subscribe(UnitsChanged);
			_EventAggregator.GetEvent<TraceSelectedEvent>().Subscribe(TraceSelectedEventHandler);
			_EventAggregator.GetEvent<PopupOpenEvent>().Subscribe(PopupOpen);

			TraceSelectCommand = new Command<TdrTrace>(CollectionViewSelected);
			EventsMoreCommand = new Command<TraceEvent>(EventsMoreClicked);

			LoadTraceCommand = new DelegateCommand<TraceFileInfo>(LoadTrace, CanLoadTrace);
			TraceChangedCommand = new DelegateCommand<TraceChangedEventData>(TraceChanged, CanTraceChanged);
			TraceEventChangedCommand = new DelegateCommand<TraceEventChangedEventData>(TraceEventChanged, CanTraceEventChanged);
			TraceSelectedCommand = new DelegateCommand<TraceSelectedEventData>(TraceSelected, CanTraceSelected);
			VpChangeRequestCommand = new DelegateCommand<VpChangeRequestEventData>(VpChangeRequest, CanVpChangeRequest);
			TraceInfoCommand = new Command<TdrTrace>(ShowTraceInfo);
			// Returning true keeps the timer repeating for the app's lifetime. Work happens only
			// on ticks where a flag is set.
			Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(400), () =>
			{
				if (_TracesNeedToBeUpdated)
				{
					// A change occured that requires the traces to be re-rendered

					foreach (TdrTrace tr in this.Traces)
					{
						// Traces is TraceManager.Current.Traces, so this loop and the one below
						// walk the same collection. This one pushes the current DisplayVp to each
						// cable.
						tr.Cable?.DisplayVp = TraceManager.DisplayVp;
						tr.Cable?.TriggerPropertyChanged(nameof(tr.Cable.DisplayVp));

					}

					// Cleared before the per-trace notifications, so a change raised during them
					// is picked up on the next tick.
					_TracesNeedToBeUpdated = false;
					foreach (TdrTrace tr in TraceManager.Current.Traces)
					{
						tr.TriggerPropertyChanged("Trace");
						// Event distances depend on Vp and units, so every event's
						// TimeToEventAdjusted is re-notified as well.
						foreach (TraceEvent te in tr.Trace.Events) te.TriggerPropertyChanged("TimeToEventAdjusted");
					}
				}

				if (TranslationTimeNeedsToBeUpdated)
				{
					TranslationTimeNeedsToBeUpdated = false;
					// Only the trace shown in the info page, if any, gets this notification.
					if (TraceManager.Current.InfoTrace != null) TraceManager.Current.InfoTrace.TriggerPropertyChanged("TheTranslationTime");
				}

				return true;
			});
		}

		/// <summary>
		/// A false ShowSelectAll always hides select-all, while a true one toggles it. For example,
		/// if it is already shown and true arrives, it gets hidden.
		/// </summary>
		public void PopupOpen(PopupOpenEventData data)
		{

			if (!data.ShowSelectAll)
			{
				ShowSelectAll = data.ShowSelectAll;
			}
			else
			{
				ShowSelectAll = !ShowSelectAll;
			}

		}

		/// <summary>
		/// Whatever the outcome, the log record built here is saved at the end. On UWP the failure
		/// paths show a message box but add no entries, so that record is saved with an empty list.
		/// </summary>
		async void LoadTrace(TraceFileInfo traceFileInfo)
		{
			LogDataModel log = new LogDataModel();
			log.LogTitle = "Open TDR File";
			log.LogDate = DateTime.Now;

			List<Logs> logs = new List<Logs>();

			TdrTrace trace = TraceUtil.GetTrace(traceFileInfo, 3000);
			// TraceUtil.GetTrace can still return a null trace if no Vps are set in Settings
			if (trace == null)
			{
				// Inside this class, Device names the string property below, so the platform check
				// has to use Xamarin.Forms.Device in full.
				if (Xamarin.Forms.Device.RuntimePlatform == "UWP")
				{
					if(PageUtil.CanPopupPageOpen("CustomAlertPage"))
					{
						var data = new CustomAlertData()
						{
							Title = AppResources.LoadError,
							Message = AppResources.UnsupportedFileFormat,
							CancelText = AppResources.OK,
							IsMessageBox = true

						};

						await Application.Current.MainPage.Navigation.PushPopupAsync(new CustomAlertPage(data));
					}
				}
				else
				{
					logs.Add(new Logs()
					{
						Key = "Status:",
						Value = "Unsuccessful",
						StatusId = 401,
					});

					logs.Add(new Logs()
					{
						Key = "Error:",
						Value = AppResources.UnsupportedFileFormat,
						StatusId = 401,
					});

					if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
					{
						var customAlertPageMobile = new CustomAlertPageMobile(
						   new CustomAlertData()
						   {
							   Title = AppResources.LoadError,
							   Message = AppResources.UnsupportedFileFormat,
							   ConfirmText = null,
							   CancelText = AppResources.OK,
							   NewEntryText = null,
							   IsDisplayAlert = true
						   }, false);

						await customAlertPageMobile.Show();
					}
				}
			}
			else
			{
				double fileVp;

				// hasFileVp is false when the cable or its Vp is missing or the formatted value
				// does not parse.
				bool hasFileVp = double.TryParse(TraceUtil.FormatVp(trace?.Cable?.Vp), out fileVp);

				// Check to see if the new trace file has the same Vp as any previously loaded files

				double? existingVp = TraceManager.Vp;

				if (hasFileVp)
				{
					// A mismatch rejects the file only when traces are already loaded. For
					// example, with 0.66 in use, 0.70 in the file and two traces loaded, the file
					// is refused; with no traces loaded, it is accepted.
					if (existingVp.HasValue && fileVp != existingVp.Value && TraceManager.Current.Traces.Count > 0)
					{
						// The Vp does not match
						// Do not add it to the list of traces
						// and let the user know the problem
						logs.Add(new Logs()
						{
							Key = "Status:",
							Value = "Unsuccessful",
							StatusId = 401,
						});

						logs.Add(new Logs()
						{
							Key = "Error:",
							Value = "Vps do not match.",
							StatusId = 401,
						});

						await VpsDontMatch(fileVp, existingVp);
					}
					else
					{

						// Add the trace to the collection
						TraceManager.VpUnit = "Decimal";
						trace.Trace.IsVisible = true;
						TraceManager.Current.AddTrace(trace);
						TraceManager.Current.SetTraceColors();

						TraceManager.Current.SetEventColors(trace.Trace);

						// A zero scale is replaced by 1.0, so the new trace starts at unit scale
						// on both axes.
						if (trace.TheScaleTime == 0) trace.TheScaleTime = 1.0;
						if (trace.TheScaleDb == 0) trace.TheScaleDb = 1.0;

						// Make the loaded trace selected
						this.SelectedTrace = trace;
						logs.Add(new Logs()
						{
							Key = "Status:",
							Value = "Successful",
							StatusId = 200,
						});

						logs.Add(new Logs()
						{
							Key = "File Opened:",
							Value = trace.FileName,
							StatusId = 500,
						});

						var traceManagerChangedEventData = new TraceManagerChangedEventData() { Trace = trace };
						// These publishes also reach this view model's own handlers, which set the
						// redraw flag and select the trace again.
						_EventAggregator.GetEvent<TraceManagerChangedEvent>().Publish(traceManagerChangedEventData);
						var traceSelectedEventData = new TraceSelectedEventData() { Trace = trace };
						_EventAggregator.GetEvent<TraceSelectedEvent>().Publish(traceSelectedEventData);

						// PromptIfSame is false, so a listener need not prompt when the new Vp
						// equals the current one.
						var vpChangeRequestEventData = new VpChangeRequestEventData() { NewVp = trace?.Cable?.Vp, PromptIfSame = false };
						_EventAggregator.GetEvent<VpChangeRequestEvent>().Publish(vpChangeRequestEventData);
					}
				}
				else
				{
					// A Vp of zero indicates that the user did not set any Vps in settings.  We have to bail.
					// otherwise it's an invalid file (did not contain a cable record)

					if (Xamarin.Forms.Device.RuntimePlatform == "UWP")
					{
						if(PageUtil.CanPopupPageOpen("CustomAlertPage"))
						{
							var data = new CustomAlertData()
							{
								Title = AppResources.LoadError,
								Message = AppResources.InvalidVp,
								CancelText = AppResources.OK,
								IsMessageBox = true

							};

							await Application.Current.MainPage.Navigation.PushPopupAsync(new CustomAlertPage(data));
						}
					}
					else
					{
						logs.Add(new Logs()
						{
							Key = "Status:",
							Value = "Unsuccessful",
							StatusId = 401,
						});

						logs.Add(new Logs()
						{
							Key = "Error:",
							Value = AppResources.InvalidVp,
							StatusId = 401,
						});
						var customAlertPageMobile = new CustomAlertPageMobile(
						   new CustomAlertData()
						   {
							   Title = AppResources.LoadError,
							   Message = AppResources.InvalidVp,
							   ConfirmText = null,
							   CancelText = AppResources.OK,
							   NewEntryText = null,
							   IsDisplayAlert = true
						   }, false);

						await customAlertPageMobile.Show();
					}
				}
			}
			// Reached on every path, so exactly one log record is written per load attempt.
			log.Logs = logs;
			LogUtil.AddLog(log);

		}

		/// <summary>
		/// Shows both Vps through TraceUtil.FormatVp in a platform-specific alert: a message box on
		/// UWP or a mobile alert elsewhere.
		/// </summary>
		async Task VpsDontMatch(double? newVp, double? existingVp)
		{
			if (Xamarin.Forms.Device.RuntimePlatform == "UWP")
			{
				if(PageUtil.CanPopupPageOpen("CustomAlertPage"))
				{
					var data = new CustomAlertData()
					{
						Title = AppResources.UnableToLoadTrace,
						Message = $"{AppResources.VpOfTrace} ({TraceUtil.FormatVp(newVp)}) {AppResources.DoesNotMatchVpOfProject} ({TraceUtil.FormatVp(existingVp)}).",
						CancelText = AppResources.OK,
						IsMessageBox = true
					};

					await Application.Current.MainPage.Navigation.PushPopupAsync(new CustomAlertPage(data));
				}
			}
			else
			{
				var customAlertPageMobile = new CustomAlertPageMobile(
				new CustomAlertData()
				{
					Title = AppResources.UnableToLoadTrace,
					Message = $"{AppResources.VpOfTrace} ({TraceUtil.FormatVp(newVp)}) {AppResources.DoesNotMatchVpOfProject} ({TraceUtil.FormatVp(existingVp)}).",
					ConfirmText = null,
					CancelText = AppResources.OK,
					NewEntryText = null,
					IsDisplayAlert = true
				});

				await customAlertPageMobile.Show();
			}
		}

		/// <summary>
		/// This and the other Can methods always return true, so their commands are always enabled.
		/// </summary>
		bool CanLoadTrace(TraceFileInfo traceFileInfo)
		{
			return true;
		}

		void TraceChangedEventHandler(TraceChangedEventData data)
		{
			// Null data or an unhandled operation such as Noop falls to the default case, and the
			// redraw flag is still set below.
			switch (data?.Operation)
			{
				case TraceChangedEventData.TraceOperation.Delete:
					TraceManager.Current.RemoveTrace(data.Trace);
					break;

				case TraceChangedEventData.TraceOperation.Update:
					data.Trace.TriggerPropertyChanged("Trace");
					break;

				case TraceChangedEventData.TraceOperation.Adjusted:
					// TranslationTime needs to be updated right away
					TranslationTimeNeedsToBeUpdated = true;
					break;

				default:
					break;
			}
			// Set for every operation, so even a Noop publish forces a refresh on the next tick.
			_TracesNeedToBeUpdated = true;
		}

		void UnitsChanged(UnitsChangedEventData data)
		{
			_TracesNeedToBeUpdated = true;
		}
		void TraceManagerChangedEventHandler(TraceManagerChangedEventData data)
		{
			_TracesNeedToBeUpdated = true;
		}

		void TraceChanged(TraceChangedEventData data)
		{
			// The publish comes back to TraceChangedEventHandler here, where Delete, Update and
			// Adjusted are applied.
			_EventAggregator.GetEvent<TraceChangedEvent>().Publish(data);
		}

		bool CanTraceChanged(TraceChangedEventData data)
		{
			return true;
		}

		void TraceEventChanged(TraceEventChangedEventData data)
		{
			// Only Delete changes data here. Any other operation just schedules a redraw.
			if (data.Operation == TraceEventChangedEventData.TraceEventOperation.Delete)
				TraceManager.Current.RemoveTraceEvent(data.Event);
			_TracesNeedToBeUpdated = true;
		}

		bool CanTraceEventChanged(TraceEventChangedEventData data)
		{
			return true;
		}

		void TraceSelected(TraceSelectedEventData data)
		{
			_EventAggregator.GetEvent<TraceSelectedEvent>().Publish(data);
		}

		bool CanTraceSelected(TraceSelectedEventData data)
		{
			return true;
		}

		void VpChangeRequest(VpChangeRequestEventData data)
		{
			_EventAggregator.GetEvent<VpChangeRequestEvent>().Publish(data);
		}

		bool CanVpChangeRequest(VpChangeRequestEventData data)
		{
			return true;
		}
		#region -=-=-=-=-=-= INotifyPropertyChanged Implementation -=-=-=-=-=-=

		public ObservableCollection<TdrTrace> Traces { get { return TraceManager.Current.Traces; } }

		public bool ShowSelectAll
		{
			get { return _ShowSelectAll; }
			// SetProperty notifies only on a change, and the extra RaisePropertyChanged notifies
			// even when the value is the same.
			set
			{
				SetProperty(ref _ShowSelectAll, value);
				RaisePropertyChanged();
			}
		}

		public string Trace { get; set; }

		public string Device { get; set; }

		public string Cable { get; set; }

		public string FileName { get; set; }

		private TdrTrace _SelectedTrace;

		public TdrTrace SelectedTrace
		{
			get { return _SelectedTrace; }
			set
			{
				SetProperty(ref _SelectedTrace, value);
				// TraceManager is kept in step on every assignment, including when the value is
				// unchanged.
				TraceManager.Current.SelectedTrace = _SelectedTrace;
			}
		}

		public bool AllTracesVisible
		{
			get { return _AllTracesVisible; }
			set
			{
				SetProperty(ref _AllTracesVisible, value);
				RaisePropertyChanged();

			}
		}

		bool _IsExpanded;

		public bool IsExpanded
		{
			get { return _IsExpanded; }
			set
			{
				SetProperty(ref _IsExpanded, value);
			}
		}

		/// <summary>
		/// Backed by a static value on TraceManager. Every set notifies the binding and publishes
		/// TraceListExpansionChangedEvent, even with the same value.
		/// </summary>
		public bool IsTraceListExpanded
		{
			get { return TraceManager.IsTraceListExpanded; }
			set
			{
				TraceManager.IsTraceListExpanded = value;
				RaisePropertyChanged();
				_EventAggregator.GetEvent<TraceListExpansionChangedEvent>().Publish();
			}
		}

		bool _IsTraceLoading;

		public bool IsTraceLoading
		{
			get { return _IsTraceLoading; }
			set
			{
				SetProperty(ref _IsTraceLoading, value);
				// Every set publishes the loading state, even when SetProperty found no change.
				_EventAggregator.GetEvent<TraceLoadingEvent>().Publish(new TraceLoadingEventData() { IsLoading = value });
			}
		}

		private void TraceSelectedEventHandler(TraceSelectedEventData data)
		{
			SelectedTrace = data.Trace;
			// Notifies again in case SetProperty saw the same trace and stayed silent.
			RaisePropertyChanged("SelectedTrace");
		}

		void CollectionViewSelected(TdrTrace data)
		{
			ShowSelectAll = false;
			this.SelectedTrace = data;
		}

		/// <summary>
		/// The filter page returns a string: "false" means it was dismissed, and any other value is
		/// handled as an option. Delete is offered only for user-defined events.
		/// </summary>
		async void EventsMoreClicked(TraceEvent data)
		{
			if(PageUtil.CanPopupPageOpen("CustomFilterPage"))
			{
				var customFilterPage = new CustomFilterPage(new CustomFilterInfo()
				{
					IsDimensionable = true,
					IsDeletable = data.IsUserDefined,
				}, data);

				var result = await customFilterPage.Show();
				if (result != "false")
					await SelectOptionResult(result, data);
			}
		}

		async Task SelectOptionResult(string result, TraceEvent eventData)
		{
			switch (result)
			{
				case "delete":
					if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
					{
						var customAlertPageMobile = new CustomAlertPageMobile(
						new CustomAlertData()
						{
							Title = "Are you sure you want to delete?",
							Message = "If you delete this event, it will no longer be shown in the chart.",
							ConfirmText = "Delete",
							CancelText = AppResources.Cancel,
							NewEntryText = null,
							IsDisplayAlert = true
						}, true);

						var data = await customAlertPageMobile.Show();

						// The confirm popup answers with the string "true" when Delete is chosen.
						if (data.Equals("true"))
						{
							eventData.DeleteMarkerColor = Xamarin.Forms.Color.Transparent;
							eventData.IsBusy = true;
							// Runs through TraceEventChanged, which removes the event from
							// TraceManager and flags a redraw.
							TraceEventChangedCommand.Execute(new TraceEventChangedEventData { Event = eventData, Operation = TraceEventChangedEventData.TraceEventOperation.Delete });
						}
					}
					break;

				case "dimensioned":
					// An Undimensioned event becomes Dimensioned, and any other type becomes
					// Undimensioned.
					if (eventData.EventType == (int)StringLists.EventType.EventTypeIndex.Undimensioned)
					{
						eventData.EventType = (int)StringLists.EventType.EventTypeIndex.Dimensioned;
					}
					else
					{
						eventData.EventType = (int)StringLists.EventType.EventTypeIndex.Undimensioned;
					}
					// A Noop publish only reaches the handler's default case, which sets the
					// redraw flag so the changed type shows.
					_EventAggregator.GetEvent<TraceChangedEvent>().Publish(new TraceChangedEventData() { Operation = TraceChangedEventData.TraceOperation.Noop });

					break;
			}
		}

		void ShowTraceInfo(TdrTrace trace)
		{
			// InfoTrace is set before the popup check, so it changes even when the info page is
			// already open.
			TraceManager.Current.InfoTrace = trace;
			if(PageUtil.CanPopupPageOpen("TraceInfoPage"))
			{
				// The navigation task is not awaited, so this method returns before the page
				// opens.
				_NavigationService.NavigateAsync("TraceInfoPage");
			}
		}
		#endregion
	}
}
