using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fenberio.TraceViewer.DbModels;
using Fenberio.TraceViewer.Events;
using Fenberio.TraceViewer.Models;
using Fenberio.TraceViewer.Utilities;
using Fenberio.TraceViewer.PopupPages;
using Fenberio.TraceViewer.ViewModels;

namespace Fenberio.TraceViewer.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TracesListPage : ContentView
    {
        private bool _IsInfoFromMinimizedWindow;

        /// <summary>
        /// Shared with TraceManager.Current, so every change here is seen by the view model and the
        /// chart.
        /// </summary>
        public ObservableCollection<TdrTrace> Traces => TraceManager.Current.Traces;

        public TracesListPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DisableClick blocks re-entry while the picker or load is in progress; a second tap
        /// returns at once.
        /// </summary>
        private async void AddTraceClicked(object sender, EventArgs e)
        {            
            if (PopUpUtil.DisableClick)
            {
                return;
            }
            PopUpUtil.DisableClick = true;
            await LoadTrace();
            PopUpUtil.DisableClick = false;
        }

        /// <summary>
        /// Returns true only when a file was picked and read. Cancelling the picker or denying
        /// permission returns false, and only a denied permission writes a log entry.
        /// </summary>
        public async Task<bool> LoadTrace()
        {
            var logModel = new LogDataModel
            {
                LogTitle = "Open TDR File",
                LogDate = DateTime.Now
            };

            var logs = new List<Logs>();

            PermissionStatus status = await Permissions.RequestAsync<Permissions.StorageRead>();

            if (status == PermissionStatus.Granted)
            {
                // Each platform filters differently: iOS by type identifier, Android by MIME type,
                // UWP by extension with a dot, macOS without one. The iOS and Android filters are
                // generic, so files other than .tdr can be picked, and their text is passed on
                // unchanged.
                var customFileType = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                    {DevicePlatform.iOS, new[] { "public.data" } },
                    {DevicePlatform.Android, new[] { "application/octet-stream" } },
                    {DevicePlatform.UWP, new[] { ".tdr" } },
                    {DevicePlatform.macOS, new[] { "tdr" } },
                });

                FileResult result = await FilePicker.PickAsync(new PickOptions
                {
                    PickerTitle = Common.Localizations.AppResources.SelectTdr,
                    FileTypes = customFileType
                });
                
                if (result != null)
                {
                    // Stored as soon as a file is picked, before the content is read.
                    Preferences.Set("LastFileName", result.FileName);
                    var vm = this.BindingContext as TracesListPageViewModel;
                    vm.IsTraceLoading = true;
                    // The pause yields to the UI so the loading state can show before the
                    // synchronous ReadToEnd runs.
                    await Task.Delay(200);
                    // The whole file is read into memory and handed to the view model as JSON
                    // text.
                    StreamReader reader = new StreamReader(await result.OpenReadAsync());
                    string loadState = reader.ReadToEnd();
                    if (loadState != null)
                    {
                        if (vm != null)
                        {
                            TraceFileInfo traceDb = new TraceFileInfo
                            {
                                TraceJson = loadState
                            };

                            vm.LoadTraceCommand.Execute(traceDb);
                        }
                        
                        return true;
                    }
                    else
                    {
                        // Unable to open file
                        vm.IsTraceLoading = false;
                    }
                }
            }
            else
            {
                // Permission Denied
                logs.Add(new Logs
                {
                    Key = "Status:",
                    Value = "Unsuccessful",
                    StatusId = 401
                });

                logs.Add(new Logs
                {
                    Key = "Error:",
                    Value = "Storage Permission is needed.",
                    StatusId = 401
                });

                logModel.Logs = logs;
                LogUtil.AddLog(logModel);

                // With no confirm text the alert offers a single OK button.
                CustomAlertPageMobile customAlertData = new CustomAlertPageMobile(new CustomAlertData
                {
                    Title = Common.Localizations.AppResources.StoragePermission,
                    Message = Common.Localizations.AppResources.StoragePermissionOpenMessage,                    
                    ConfirmText = null,
                    CancelText = Common.Localizations.AppResources.OK,
                    NewEntryText = null,
                    IsDisplayAlert = true,
                }, false, 1);

                await customAlertData.Show();
            }
            return false;
        }

        /// <summary>
        /// Checking the master box while at least one trace is already visible changes nothing.
        /// Example: with 3 traces and 1 visible, checking leaves the other 2 hidden. Unchecking
        /// always hides every trace.
        /// </summary>
        private void OnAllTracesVisibilityChanged(object sender, CheckedChangedEventArgs e)
        {
            // Counted before the loop, so the early return sees visibility as it was before this
            // change.
            int trueCount = Traces.Count(t => t.Trace.IsVisible);
            var cb = sender as CheckBox;
            var vm = BindingContext as TracesListPageViewModel;

            if (vm != null)
            {
                if(trueCount >= 1 && cb.IsChecked == true)
                {
                    return;
                }

                foreach (TdrTrace t in Traces)
                {
                    t.Trace.IsVisible = e.Value;
                    // IsVisible lives on the inner Trace object, so bindings on the TdrTrace are
                    // only refreshed by raising the change for "Trace".
                    t.TriggerPropertyChanged("Trace");
                }
                vm.AllTracesVisible = e.Value;
            }
        }

        /// <summary>
        /// Checking a trace while any trace is visible syncs its event checkboxes, but when exactly
        /// one event is visible they are touched only if the trace has a single event. Unchecking
        /// only clears the all-events flag and leaves event checkboxes alone. If no trace is
        /// visible, the master flag is cleared.
        /// </summary>
        private void OnTraceVisibilityChanged(object sender, CheckedChangedEventArgs e)
        {
            int eventCount = 0;
            var cb = sender as CheckBox;

            if (cb?.BindingContext is TdrTrace tr)
            {
                var vm = BindingContext as TracesListPageViewModel;

                if(vm != null)
                {
                    eventCount = tr.Trace.Events.Count(ev => ev.IsVisible);
                    int trueCountTraces = Traces.Count(t => t.Trace.IsVisible);
                    if (trueCountTraces >= 1)
                    {
                        if (cb.IsChecked == true)
                        {
                            if (eventCount != 1)
                            {
                                // The lookup depends on the XAML nesting: the checkbox's
                                // grandparent must contain the element named "EventsListStk".
                                var traceInfoControl = cb.Parent?.Parent?.FindByName("EventsListStk") as StackLayout;
                                traceInfoControl?.ForceLayout();
                                // Iterate through the event list in trace info
                                foreach (View item in traceInfoControl.Children)
                                {
                                    var eventCheckbox = item.FindByName("EventVisibilityCheckbox") as CheckBox;
                                    if(eventCheckbox != null)
                                    {
                                        // Setting IsChecked raises CheckedChanged when the value
                                        // changes, so OnEventVisibilityChanged runs once per
                                        // changed event and the chart refreshes once per event.
                                        eventCheckbox.IsChecked = e.Value;
                                    }
                                }
                                vm.AllTracesVisible = true;
                            }
                            else
                            {
                                if(tr.Trace.Events.Count() == 1)
                                {
                                    var traceInfoControl = cb.Parent?.Parent?.FindByName("EventsListStk") as StackLayout;
                                    traceInfoControl?.ForceLayout();

                                    // Iterate through the event list in trace info
                                    foreach (View item in traceInfoControl.Children)
                                    {
                                        var eventCheckbox = item.FindByName("EventVisibilityCheckbox") as CheckBox;
                                        if (eventCheckbox != null)
                                        {
                                            eventCheckbox.IsChecked = e.Value;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            tr.Trace.IsAllEventsVisible = e.Value;
                        }
                    }
                    else
                    {
                        tr.Trace.IsAllEventsVisible = e.Value;
                        
                        vm.AllTracesVisible = false;
                    }

                    // Trace visibility follows the checkbox in every branch above, then the chart
                    // is told to update this trace.
                    tr.Trace.IsVisible = cb.IsChecked;

                    var traceChanged = new TraceChangedEventData
                    {
                        Trace = tr,
                        Operation = TraceChangedEventData.TraceOperation.Update
                    };

                    vm.TraceChangedCommand.Execute(traceChanged);
                }
            }
        }

        /// <summary>
        /// Every trace is re-evaluated, not only the one owning this event. Checking any event
        /// re-shows every trace that has a visible event. A trace left with no visible events loses
        /// its all-events flag but keeps its own visibility.
        /// </summary>
        private void OnEventVisibilityChanged(object sender, CheckedChangedEventArgs e)
        {
            var cb = sender as CheckBox;

            if (cb?.BindingContext is TraceEvent eventInfo)
            {
                var vm = BindingContext as TracesListPageViewModel;

                if (vm != null)
                {
                    //Used to refresh the chart ( toggle event bubbles )
                    var traceChanged = new TraceChangedEventData
                    {
                        Trace = null
                    };

                    vm.TraceChangedCommand.Execute(traceChanged);
                    
                    foreach (var tr in Traces)
                    {
                        if(tr.Trace.Events.Count(ev => ev.IsVisible) >= 1)
                        {
                            if (cb.IsChecked)
                            {
                                tr.Trace.IsVisible = true;
                                tr.Trace.IsAllEventsVisible = true;
                            }
                        }
                        else
                        {
                            tr.Trace.IsAllEventsVisible = false;
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// When checking and the trace already has a visible event, the event checkboxes are left
        /// untouched. Only when the all-events flag is also set are the trace and the master flag
        /// turned on. Otherwise every event checkbox is forced to the new value and the trace is
        /// updated.
        /// </summary>
        private void OnAllEventsVisibilityChanged(object sender, CheckedChangedEventArgs e)
        {
            var cb = sender as CheckBox;

            if (cb != null)
            {
                var tr = cb.BindingContext as TdrTrace;

                if (tr != null)
                {
                    var vm = BindingContext as TracesListPageViewModel;
                    if (vm != null)
                    {
                        if (tr.Trace.Events.Count(c => c.IsVisible) >= 1)
                        {
                            if (cb.IsChecked)
                            {
                                if (tr.Trace.IsAllEventsVisible)
                                {
                                    tr.Trace.IsVisible = cb.IsChecked;
                                    vm.AllTracesVisible = cb.IsChecked;
                                }
                                
                                return;
                            }
                        }

                        var traceInfoControl = cb.Parent?.Parent?.FindByName("EventsListStk") as StackLayout;
                        traceInfoControl?.ForceLayout();

                        foreach (View item in traceInfoControl.Children)
                        {
                            var eventCheckbox = item.FindByName("EventVisibilityCheckbox") as CheckBox;
                            if (eventCheckbox != null)
                            {
                                eventCheckbox.IsChecked = e.Value;
                            }
                        }

                        var traceChanged = new TraceChangedEventData
                        {
                            Trace = tr,
                            Operation = TraceChangedEventData.TraceOperation.Update
                        };

                        vm.TraceChangedCommand.Execute(traceChanged);
                    }
                }
            }
        }

        /// <summary>
        /// On iOS and Android the delete needs confirmation; on every other platform the trace is
        /// deleted at once.
        /// </summary>
        private async void DeleteTraceClicked(object sender, EventArgs e)
        {
            var vm = BindingContext as TracesListPageViewModel;

            if (vm != null)
            {
                var trace = (sender as Button)?.BindingContext as TdrTrace;

                if (trace != null)
                {
                    if(Device.RuntimePlatform == "iOS" || Device.RuntimePlatform == "Android")
                    {
                        // Returns without deleting when the alert page cannot be opened, so a
                        // second tap cannot stack another alert.
                        if (!PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                        {
                            return;
                        }
                        CustomAlertPageMobile customAlertData = new CustomAlertPageMobile(new CustomAlertData
                        {
                            Title = "Are you sure you want to delete?",
                            Message = "If you delete this trace, it will no longer be shown in the chart.",
                            ConfirmText = "Delete",
                            CancelText = Common.Localizations.AppResources.Cancel,
                            NewEntryText = null,
                            IsDisplayAlert = true,
                        }, true, 1);

                        string confirmDelete = await customAlertData.Show();

                        // The alert reports its choice as a string, and only "true" counts as
                        // confirmation.
                        if (confirmDelete.Equals("true"))
                        {
                            var traceChanged = new TraceChangedEventData
                            {
                                Trace = trace,
                                Operation = TraceChangedEventData.TraceOperation.Delete
                            };
                            vm.TraceChangedCommand.Execute(traceChanged);
                        }
                    }
                    else
                    {
                        var traceChanged = new TraceChangedEventData
                        {
                            Trace = trace,
                            Operation = TraceChangedEventData.TraceOperation.Delete
                        };
                        vm.TraceChangedCommand.Execute(traceChanged);
                    }
                }
            }
        }

        private async void DeleteEventClicked(object sender, EventArgs e)
        {
            var vm = BindingContext as TracesListPageViewModel;

            if (vm != null)
            {
                var traceEvent = (sender as Button)?.BindingContext as TraceEvent;

                if (traceEvent != null)
                {
                    // This test prompts on every platform except UWP and macOS. The trace delete
                    // prompts only on iOS and Android, so other platforms behave differently
                    // between the two deletes.
                    if(Device.RuntimePlatform != "UWP" && Device.RuntimePlatform != "macOS")
                    {
                        if (!PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                        {
                            return;
                        }

                        CustomAlertPageMobile customAlertData = new CustomAlertPageMobile(new CustomAlertData
                        {
                            Title = "Are you sure you want to delete?",
                            Message = "If you delete this event from the trace it will no longer be shown in the chart.",
                            ConfirmText = "Delete",
                            CancelText = Common.Localizations.AppResources.Cancel,
                            NewEntryText = null,
                            IsDisplayAlert = true,
                        }, true, 1);

                        string confirmDelete = await customAlertData.Show();

                        if (confirmDelete.Equals("true"))
                        {
                            // Only the confirmed path sets the marker colour and busy state before
                            // deleting; the direct path below does neither.
                            traceEvent.DeleteMarkerColor = Color.Transparent;

                            traceEvent.IsBusy = true;
                            var traceEventChanged = new TraceEventChangedEventData()
                            {
                                Event = traceEvent,
                                Operation = TraceEventChangedEventData.TraceEventOperation.Delete
                            };
                            vm.TraceEventChangedCommand.Execute(traceEventChanged);
                        }
                    }
                    else
                    {
                        var traceEventChanged = new TraceEventChangedEventData()
                        {
                            Event = traceEvent,
                            Operation = TraceEventChangedEventData.TraceEventOperation.Delete
                        };
                        vm.TraceEventChangedCommand.Execute(traceEventChanged);
                    }
                }
            }
        }

        /// <summary>
        /// A null trace asks for a whole-chart refresh rather than an update of one trace.
        /// </summary>
        private void EventTypeChanged(object sender, EventArgs e)
        {
            var vm = BindingContext as TracesListPageViewModel;

            if (vm != null)
            {
                var traceChanged = new TraceChangedEventData
                {
                    Trace = null
                };

                vm.TraceChangedCommand.Execute(traceChanged);
            }
        }

        private void ExpandTraceViewClicked(object sender, EventArgs e)
        {
            if (!(BindingContext is TracesListPageViewModel vm))
            {
                return;
            }

            vm.IsTraceListExpanded = !vm.IsTraceListExpanded;
        }

        /// <summary>
        /// Converts the cable's Vp into the unit chosen in TraceManager.VpUnit. Example: Vp 0.66
        /// gives about 197.863 in m/µs and about 649.157 in f/µs. Any other unit passes Vp through
        /// unchanged. A trace without a cable yields a null NewVp.
        /// </summary>
        private void VpClicked(object sender, EventArgs e)
        {
            if (sender is Frame VpFrame)
            {
                if (VpFrame.BindingContext is TdrTrace _tdrTrace)
                {
                    var vm = BindingContext as TracesListPageViewModel;

                    if (vm != null)
                    {
                        VpChangeRequestEventData _eventArgs = new VpChangeRequestEventData();
                        if (TraceManager.VpUnit == "m/µs")
                            _eventArgs = new VpChangeRequestEventData()
                            {
                                NewVp = _tdrTrace?.Cable?.Vp * 1000 * 0.29979246854782104,
                                PromptIfSame = true
                            };
                        else if (TraceManager.VpUnit == "f/µs")
                            _eventArgs = new VpChangeRequestEventData()
                            {
                                NewVp = _tdrTrace?.Cable?.Vp * 1000 * 0.9835709929466248,
                                PromptIfSame = true
                            };
                        else
                            _eventArgs = new VpChangeRequestEventData()
                            {
                                NewVp = _tdrTrace?.Cable?.Vp,
                                PromptIfSame = true
                            };
                        vm.VpChangeRequestCommand.Execute(_eventArgs);
                    }
                }
            }
        }
        
        private void OnEventDetailsChanged(object sender, CheckedChangedEventArgs e)
        {
            var cb = sender as CheckBox;
            
            if (cb?.BindingContext is TraceEvent eventInfo)
            {
                var vm = BindingContext as TracesListPageViewModel;

                if (vm != null)
                {
                    var traceChanged = new TraceChangedEventData
                    {
                        Trace = null
                    };
                    //Used to trigger chart reload
                    vm.TraceChangedCommand.Execute(traceChanged);
                }
            }
        }

        /// <summary>
        /// ShowDetails is set on the models first. Syncing the per-event checkboxes afterwards then
        /// fires OnEventDetailsChanged for each checkbox whose value changes, each reloading the
        /// chart.
        /// </summary>
        private void OnAllEventsDetailsChanged(object sender, CheckedChangedEventArgs e)
        {
            var cb = sender as CheckBox;

            if (cb != null)
            {
                var tr = cb.BindingContext as TdrTrace;

                if (tr != null)
                {
                    var vm = BindingContext as TracesListPageViewModel;
                    
                    if (vm != null)
                    {
                        foreach (TraceEvent eachEvent in tr.Trace.Events)
                        {
                            eachEvent.ShowDetails = e.Value;
                        }

                        var traceChanged = new TraceChangedEventData
                        {
                            Trace = tr,
                            Operation = TraceChangedEventData.TraceOperation.Update
                        };

                        vm.TraceChangedCommand.Execute(traceChanged);
                        
                        var traceInfoControl = cb.Parent?.Parent?.FindByName("EventsListStk") as StackLayout;
                        traceInfoControl?.ForceLayout();

                        // Iterate through the event list in trace info
                        foreach (View item in traceInfoControl.Children)
                        {
                            var eventDetailsCheckbox = item.FindByName("EventDetailsCheckbox") as CheckBox;
                            if (eventDetailsCheckbox != null)
                            {
                                eventDetailsCheckbox.IsChecked = e.Value;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expanding an event hides the select-all control.
        /// </summary>
        private void EventExpanderTapped(object sender, EventArgs e)
        {
            if (!(BindingContext is TracesListPageViewModel vm))
            {
                return;
            }

            vm.ShowSelectAll = false;
        }
        
        /// <summary>
        /// Runs on every property change of the frame. It keeps the content clipped and asks the
        /// expander to recompute its size so the expanded area follows the frame. The four-level
        /// Parent chain is tied to the XAML nesting.
        /// </summary>
        private void EventInfoFramePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ((sender as Frame).IsClippedToBounds) = true;
            var expander = ((sender as Frame)?.Parent?.Parent?.Parent?.Parent) as Xamarin.CommunityToolkit.UI.Views.Expander;
            expander?.ForceUpdateSize();
        }

        private void CheckBoxTracesTapped(object sender, EventArgs e)
        {
            if (!(BindingContext is TracesListPageViewModel vm))
            {
                return;
            }

            vm.AllTracesVisible = !vm.AllTracesVisible;
        }
        
        private void DetailsSwitchToggled(object sender, ToggledEventArgs e)
        {
            var details = sender as Switch;
            if (details?.BindingContext is TraceEvent eventInfo)
            {
                var vm = BindingContext as TracesListPageViewModel;

                if (vm != null)
                {
                    //Used to refresh the chart ( toggle event details )
                    var traceChanged = new TraceChangedEventData
                    {
                        Trace = null
                    };

                    vm.TraceChangedCommand.Execute(traceChanged);
                }
            }
        }
    }
}
