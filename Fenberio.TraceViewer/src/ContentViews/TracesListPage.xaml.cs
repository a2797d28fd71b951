/*
 * Code-behind for the trace list panel: it lets the user pick a trace file and hands its JSON text
 * to the view model, builds each mobile trace row and its event rows in code, and responds to the
 * row controls. The visibility checkboxes, detail switches and delete buttons update flags on the
 * shared TdrTrace and TraceEvent models from TraceManager.Current.Traces. Most changes then go to
 * the view model through TraceChangedCommand or TraceEventChangedCommand; a null Trace in that
 * data asks the chart to refresh. Handlers find sibling controls by walking a fixed number of
 * parents and calling FindByName, so they depend on the layout nesting in CreateTraceItemView. The
 * constructor must run LoadDataTemplate before any row is built, because CreateEventItemView reads
 * the template it stores.
 */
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
using Fenberio.TraceViewer.CustomRenderer;
using Common.Localizations;
using Xamarin.Forms.Internals;
using Expander = Xamarin.CommunityToolkit.UI.Views.Expander;

namespace Fenberio.TraceViewer.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TracesListPage : ContentView
    {
        private bool _IsInfoFromMinimizedWindow;

        /// <summary>
        /// All handlers count and iterate over this shared collection, so they act on the same
        /// trace instances that the view model and chart use.
        /// </summary>
        public ObservableCollection<TdrTrace> Traces => TraceManager.Current.Traces;

        public TracesListPage()
        {
            // Must run before the template assignment below so that TraceListMobileCv and
            // TracesList, which the row builders bind against, already exist.
            InitializeComponent();
            // The mobile event row template, used by CreateEventItemView.
            LoadDataTemplate();
            // Each mobile row is built by CreateTraceItemView, its events by CreateEventItemView.
            TraceListMobileCv.ItemTemplate = new DataTemplate(CreateTraceItemView);
        }

        /// <summary>
        /// The shared PopUpUtil.DisableClick flag stays set while LoadTrace runs, so further taps
        /// return at once instead of opening a second picker; the flag is cleared only after
        /// LoadTrace completes.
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
        /// Returns true only when the user picked a file and its text was read; it returns false
        /// when the user cancels the picker or storage permission is refused. Parsing and adding
        /// the trace happen in the view model's LoadTraceCommand, not here.
        /// </summary>
        public async Task<bool> LoadTrace()
        {
            // This log entry is filled and stored only on the permission-denied path below.
            var logModel = new LogDataModel
            {
                LogTitle = "Open TDR File",
                LogDate = DateTime.Now
            };

            var logs = new List<Logs>();

            // Only a Granted status moves on to the picker; any other status, such as Denied or
            // Restricted, takes the logging and alert path.
            PermissionStatus status = await Permissions.RequestAsync<Permissions.StorageRead>();

            if (status == PermissionStatus.Granted)
            {
                // Each platform filters by its own identifier form: a type identifier on iOS, a
                // MIME type on Android, an extension with a dot on UWP and an extension without a
                // dot on macOS.
                var customFileType = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                    {DevicePlatform.iOS, new[] { "public.data" } },
                    {DevicePlatform.Android, new[] { "application/octet-stream" } },
                    {DevicePlatform.UWP, new[] { ".tdr" } },
                    {DevicePlatform.macOS, new[] { "tdr" } },
                });

                // PickAsync returns null when the user dismisses the picker, which falls through
                // to return false with nothing logged.
                FileResult result = await FilePicker.PickAsync(new PickOptions
                {
                    PickerTitle = Common.Localizations.AppResources.SelectTdr,
                    FileTypes = customFileType
                });
                
                if (result != null)
                {
                    // The picked name is saved under the "LastFileName" preference before the file
                    // is read, so it is recorded even if loading does not finish.
                    Preferences.Set("LastFileName", result.FileName);
                    var vm = this.BindingContext as TracesListPageViewModel;
                    // The loading flag is set before the read so that a bound indicator shows
                    // while the file is processed.
                    vm.IsTraceLoading = true;
                    // Awaiting the 200 ms delay yields to the UI thread, so the IsTraceLoading
                    // change can reach bound views before the synchronous read below.
                    await Task.Delay(200);
                    using StreamReader reader = new StreamReader(await result.OpenReadAsync());
                    // Reads the whole file into one string in memory; the JSON is passed on
                    // without any check here.
                    string traceJson = reader.ReadToEnd();
                    if (traceJson != null)
                    {
                        if (vm != null)
                        {
                            // Only TraceJson is filled in; any other TraceFileInfo data is left
                            // for the view model to handle.
                            TraceFileInfo traceFileInfo = new TraceFileInfo
                            {
                                TraceJson = traceJson
                            };

                            // IsTraceLoading is cleared only after Execute returns, so the
                            // indicator covers the command's synchronous work.
                            vm.LoadTraceCommand.Execute(traceFileInfo);
                            vm.IsTraceLoading = false;
                        }
                        
                        // True means a file was read, whether or not a view model was present to
                        // load it.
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

                // Both entries carry StatusId 401, which groups them as the failed outcome of the
                // "Open TDR File" log.
                logs.Add(new Logs
                {
                    Key = "Error:",
                    Value = "Storage Permission is needed.",
                    StatusId = 401
                });

                logModel.Logs = logs;
                // The log is stored before the alert is shown, so it is kept even if the user
                // never dismisses the alert.
                LogUtil.AddLog(logModel);

                // ConfirmText is null, so the alert offers only the localized OK as its cancel
                // text.
                CustomAlertPageMobile alertPage = new CustomAlertPageMobile(new CustomAlertData
                {
                    Title = Common.Localizations.AppResources.StoragePermission,
                    Message = Common.Localizations.AppResources.StoragePermissionOpenMessage,                    
                    ConfirmText = null,
                    CancelText = Common.Localizations.AppResources.OK,
                    NewEntryText = null,
                    IsDisplayAlert = true,
                }, false, 1);

                // The alert's result is not used; awaiting it keeps LoadTrace, and so the
                // DisableClick guard, active until the user closes it.
                await alertPage.Show();
            }
            // Reached when the picker was cancelled or permission was refused.
            return false;
        }

        /// <summary>
        /// When at least one trace is already visible and the checkbox is now checked, nothing
        /// changes. Otherwise every trace gets the new value. For example, with three traces and
        /// one visible, checking is a no-op, while unchecking hides all three and sets
        /// AllTracesVisible to false.
        /// </summary>
        private void OnAllTracesVisibilityChanged(object sender, CheckedChangedEventArgs e)
        {
            // The count is taken before any trace is changed, so it reflects the state at the
            // moment the checkbox changed.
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
                    // IsVisible lives on the nested Trace object, so raising "Trace" on the
                    // TdrTrace makes bindings with paths such as "Trace.IsVisible" read the value
                    // again.
                    t.TriggerPropertyChanged("Trace");
                }
                // Stored after the loop, so the view model flag matches what was applied to every
                // trace.
                vm.AllTracesVisible = e.Value;
            }
        }

        /// <summary>
        /// Keeps a trace's event checkboxes, its all-events flag and the page-wide flag in step
        /// with the trace checkbox, then always stores the checkbox state in Trace.IsVisible and
        /// sends an Update. Both counts below are taken when the handler runs, before
        /// Trace.IsVisible is changed at the end.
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
                    // The number of visible events in this trace decides whether the event
                    // checkboxes are pushed to the new value.
                    eventCount = tr.Trace.Events.Count(ev => ev.IsVisible);
                    int trueCountTraces = Traces.Count(t => t.Trace.IsVisible);
                    // With no trace visible, only the trace's all-events flag follows the
                    // checkbox, and AllTracesVisible is cleared.
                    if (trueCountTraces >= 1)
                    {
                        if (cb.IsChecked == true)
                        {
                            // If the visible-event count is not exactly one, every event checkbox
                            // in this row is set to the new value. Example: a trace with 4 events
                            // and 0 or 2 visible has all 4 set when checked.
                            if (eventCount != 1)
                            {
                                // From the checkbox, Parent is the header stack and Parent.Parent
                                // is the header grid. FindByName walks up to the NameScope set on
                                // the row's item stack, so it returns this row's own events stack
                                // and not another row's.
                                var traceInfoControl = cb.Parent?.Parent?.FindByName("EventsListStk") as StackLayout;
                                // Forces a layout pass on the events stack before its children are
                                // walked.
                                traceInfoControl?.ForceLayout();
                                // Iterate through the event list in trace info
                                foreach (View item in traceInfoControl.Children)
                                {
                                    // When a checkbox is found, setting its IsChecked raises its
                                    // CheckedChanged, which runs OnEventVisibilityChanged for that
                                    // event.
                                    var eventCheckbox = item.FindByName("EventVisibilityCheckbox") as CheckBox;
                                    if(eventCheckbox != null)
                                    {
                                        eventCheckbox.IsChecked = e.Value;
                                    }
                                }
                                // Checking a trace while others are visible marks the page-wide
                                // visibility flag as set.
                                vm.AllTracesVisible = true;
                            }
                            else
                            {
                                // With exactly one visible event, the event checkboxes are pushed
                                // only when the trace has exactly one event in total. Example: 1
                                // of 1 visible is pushed, but 1 of 4 visible is left as it is.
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
                            // Unchecking while some trace is visible changes only the all-events
                            // flag; the event checkboxes are left alone.
                            tr.Trace.IsAllEventsVisible = e.Value;
                        }
                    }
                    else
                    {
                        tr.Trace.IsAllEventsVisible = e.Value;
                        
                        // No trace was visible, so the page-wide flag is cleared whatever the new
                        // value is.
                        vm.AllTracesVisible = false;
                    }

                    // Set from the checkbox after all the branches above, so each of them ends
                    // with the same visibility write.
                    tr.Trace.IsVisible = cb.IsChecked;

                    var traceChanged = new TraceChangedEventData
                    {
                        Trace = tr,
                        Operation = TraceChangedEventData.TraceOperation.Update
                    };

                    // The Update operation carries the changed trace so the view model can redraw
                    // that trace.
                    vm.TraceChangedCommand.Execute(traceChanged);
                }
            }
        }

        /// <summary>
        /// First asks for a chart refresh, then sweeps every trace, not only the one that owns this
        /// event. A trace with at least one visible event becomes visible and has its all-events
        /// flag set, but only when this checkbox was checked. A trace with no visible events has
        /// its all-events flag cleared.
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

                    // Sent before the sweep, so the refresh sees the event flags but not the trace
                    // flags that the sweep changes.
                    vm.TraceChangedCommand.Execute(traceChanged);
                    
                    foreach (var tr in Traces)
                    {
                        if(tr.Trace.Events.Count(ev => ev.IsVisible) >= 1)
                        {
                            // When unchecking, traces that still have visible events are left as
                            // they are.
                            if (cb.IsChecked)
                            {
                                tr.Trace.IsVisible = true;
                                tr.Trace.IsAllEventsVisible = true;
                            }
                        }
                        else
                        {
                            // Runs whether the sender was checked or not, so a trace whose last
                            // visible event was just hidden always loses its all-events flag.
                            tr.Trace.IsAllEventsVisible = false;
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// Checking the all-events box when the trace already has visible events changes no event
        /// checkboxes and sends no update. In every other case, each event checkbox in the row is
        /// set to the new value and an Update is sent. Example: unchecking with 3 visible events
        /// clears all three, and checking with 0 visible checks all of them.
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
                                // The trace and the page-wide flag become visible only when the
                                // all-events flag on the model is already set.
                                if (tr.Trace.IsAllEventsVisible)
                                {
                                    tr.Trace.IsVisible = cb.IsChecked;
                                    vm.AllTracesVisible = cb.IsChecked;
                                }
                                
                                // This early return skips both the event loop and the Update
                                // command below.
                                return;
                            }
                        }

                        // Same lookup as in OnTraceVisibilityChanged: the checkbox's parent is the
                        // events header grid, and its parent is the events grid, inside the row's
                        // NameScope.
                        var traceInfoControl = cb.Parent?.Parent?.FindByName("EventsListStk") as StackLayout;
                        traceInfoControl?.ForceLayout();

                        foreach (View item in traceInfoControl.Children)
                        {
                            var eventCheckbox = item.FindByName("EventVisibilityCheckbox") as CheckBox;
                            if (eventCheckbox != null)
                            {
                                // Each found event checkbox raises its own CheckedChanged, so
                                // OnEventVisibilityChanged runs once for each event that actually
                                // changes.
                                eventCheckbox.IsChecked = e.Value;
                            }
                        }

                        var traceChanged = new TraceChangedEventData
                        {
                            Trace = tr,
                            Operation = TraceChangedEventData.TraceOperation.Update
                        };

                        // Sent after the event checkboxes are set, so the view model sees the new
                        // event visibility.
                        vm.TraceChangedCommand.Execute(traceChanged);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the trace bound to the pressed button. On iOS and Android the user must confirm
        /// first; on every other platform the delete is sent at once.
        /// </summary>
        private async void DeleteTraceClicked(object sender, EventArgs e)
        {
            var vm = BindingContext as TracesListPageViewModel;

            if (vm != null)
            {
                var trace = (sender as Button)?.BindingContext as TdrTrace;

                if (trace != null)
                {
                    if(Xamarin.Forms.Device.RuntimePlatform == "iOS" || Xamarin.Forms.Device.RuntimePlatform == "Android")
                    {
                        // If CanPopupPageOpen reports false for this page name, the tap is dropped
                        // and no alert is opened.
                        if (!PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                        {
                            return;
                        }
                        CustomAlertPageMobile alertPage = new CustomAlertPageMobile(new CustomAlertData
                        {
                            Title = "Are you sure you want to delete?",
                            Message = "If you delete this trace, it will no longer be shown in the chart.",
                            ConfirmText = "Delete",
                            CancelText = Common.Localizations.AppResources.Cancel,
                            NewEntryText = null,
                            IsDisplayAlert = true,
                        }, true, 1);

                        // The alert returns its answer as a string; only the exact lowercase text
                        // "true" counts as confirmation, and any other result leaves the trace in
                        // place.
                        string confirmDelete = await alertPage.Show();

                        if (confirmDelete.Equals("true"))
                        {
                            var traceChanged = new TraceChangedEventData
                            {
                                Trace = trace,
                                Operation = TraceChangedEventData.TraceOperation.Delete
                            };
                            // Deletion itself happens in the view model; the Delete operation
                            // carries the TdrTrace taken from the button's BindingContext.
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

        /// <summary>
        /// Deletes the event bound to the pressed button. Unlike trace deletion, confirmation is
        /// skipped only on UWP and macOS, so any platform other than those two, not just iOS and
        /// Android, shows the alert.
        /// </summary>
        private async void DeleteEventClicked(object sender, EventArgs e)
        {
            var vm = BindingContext as TracesListPageViewModel;

            if (vm != null)
            {
                var traceEvent = (sender as Button)?.BindingContext as TraceEvent;

                if (traceEvent != null)
                {
                    if(Xamarin.Forms.Device.RuntimePlatform != "UWP" && Xamarin.Forms.Device.RuntimePlatform != "macOS")
                    {
                        if (!PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                        {
                            return;
                        }

                        CustomAlertPageMobile alertPage = new CustomAlertPageMobile(new CustomAlertData
                        {
                            Title = "Are you sure you want to delete?",
                            Message = "If you delete this event from the trace it will no longer be shown in the chart.",
                            ConfirmText = "Delete",
                            CancelText = Common.Localizations.AppResources.Cancel,
                            NewEntryText = null,
                            IsDisplayAlert = true,
                        }, true, 1);

                        string confirmDelete = await alertPage.Show();

                        // Only the exact string "true" confirms; anything else leaves the event
                        // untouched.
                        if (confirmDelete.Equals("true"))
                        {
                            // Only the confirmed path clears the delete marker colour and marks
                            // the event busy before sending the command; the UWP and macOS path
                            // sends the delete without changing these properties.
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
        /// Sends a TraceChangedEventData with a null Trace, the same refresh request the event
        /// handlers use, so the chart redraws after the event type changes.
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

            // Flips the view model's expanded flag; the layout follows it through bindings.
            vm.IsTraceListExpanded = !vm.IsTraceListExpanded;
        }

        /// <summary>
        /// Asks the view model to change the Vp to the tapped trace's cable Vp, first converting it
        /// to the display unit chosen in TraceManager.VpUnit.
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
                        // This default instance is replaced in every branch below.
                        VpChangeRequestEventData _eventArgs = new VpChangeRequestEventData();
                        // The unit is matched by exact string. For "m/µs" the cable Vp is
                        // multiplied by 1000 and by VP_CONST_NSEC_TO_METER; for "f/µs" it is
                        // multiplied by 1000 and by VP_CONST_NSEC_TO_FEET; any other unit,
                        // including null, passes the raw Vp. If the trace has no Cable, the
                        // null-conditional chain makes NewVp null in every branch.
                        if (TraceManager.VpUnit == "m/µs")
                            _eventArgs = new VpChangeRequestEventData()
                            {
                                NewVp = _tdrTrace?.Cable?.Vp * 1000 * TraceManager.VP_CONST_NSEC_TO_METER,
                                PromptIfSame = true
                            };
                        else if (TraceManager.VpUnit == "f/µs")
                            _eventArgs = new VpChangeRequestEventData()
                            {
                                NewVp = _tdrTrace?.Cable?.Vp * 1000 * TraceManager.VP_CONST_NSEC_TO_FEET,
                                PromptIfSame = true
                            };
                        else
                            _eventArgs = new VpChangeRequestEventData()
                            {
                                NewVp = _tdrTrace?.Cable?.Vp,
                                PromptIfSame = true
                            };
                        // PromptIfSame is true in every branch, so the view model is asked to
                        // prompt even when the new value equals the current one.
                        vm.VpChangeRequestCommand.Execute(_eventArgs);
                    }
                }
            }
        }
        
        /// <summary>
        /// Changing the details checkbox on any event only requests a full chart reload; the event
        /// itself is not passed along.
        /// </summary>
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
        /// Sets ShowDetails on every event model before sending the Update, so the view model
        /// redraws with the new details state. Afterwards it also sets each EventDetailsCheckbox
        /// found in the row to the same value.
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
                        
                        // Same parent walk as the visibility handlers: from the all-events
                        // checkbox up to the events grid, then a lookup in the row's NameScope.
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

        private void EventExpanderTapped(object sender, EventArgs e)
        {
            if (!(BindingContext is TracesListPageViewModel vm))
            {
                return;
            }

            // Tapping any event row clears the view model's ShowSelectAll flag.
            vm.ShowSelectAll = false;
        }
        
        /// <summary>
        /// Runs on every property change of an events frame. It keeps clipping on and asks the
        /// Expander four parents up to recompute its size, so the expanded row grows or shrinks
        /// with the event list. Assigning the same IsClippedToBounds value again raises no new
        /// PropertyChanged, so the handler does not keep triggering itself.
        /// </summary>
        private void EventInfoFramePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ((sender as Frame).IsClippedToBounds) = true;
            // The as-cast depends on the exact nesting above the frame; if that nesting changes,
            // the result is null and no resize happens.
            var expander = ((sender as Frame)?.Parent?.Parent?.Parent?.Parent) as Xamarin.CommunityToolkit.UI.Views.Expander;
            expander?.ForceUpdateSize();
        }

        private void CheckBoxTracesTapped(object sender, EventArgs e)
        {
            if (!(BindingContext is TracesListPageViewModel vm))
            {
                return;
            }

            // Flips the page-wide visibility flag.
            vm.AllTracesVisible = !vm.AllTracesVisible;
        }
        
        /// <summary>
        /// Any details switch change only requests a chart refresh; ShowDetails itself is updated
        /// through the switch's binding.
        /// </summary>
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

        /// <summary>
        /// Builds one mobile trace row for the CollectionView; its BindingContext is a TdrTrace.
        /// The header holds a colour strip, a visibility checkbox, the file name, an expand arrow
        /// and info and delete buttons. The expanded content shows device, cable and Vp details and
        /// a framed list of events whose rows come from CreateEventItemView. Handlers find controls
        /// by the names registered here, so names and nesting must stay in step with them.
        /// </summary>
        private View CreateTraceItemView()
        {
            var itemStack = new StackLayout { Spacing = 0d };
            // Each row gets its own NameScope, so FindByName called inside the row finds that
            // row's HeaderGrid, DeleteTraceMobileBtn and EventsListStk even though every row
            // registers the same names.
            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(itemStack, nameScope);

            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(new VisualState { Name = "Normal" });
            // The Selected state sets a transparent background, so a selected row keeps its normal
            // look instead of a selection highlight.
            var selectedState = new VisualState { Name = "Selected" };
            selectedState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            commonStates.States.Add(selectedState);
            VisualStateManager.GetVisualStateGroups(itemStack).Add(commonStates);

            // The background comes from a dynamic resource, so it follows theme changes at
            // runtime.
            var outerGrid = new Grid { VerticalOptions = LayoutOptions.Start };
            outerGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryWhite");

            var expander = new Expander { AutomationId = "ExpanderHeaderTrace" };

            // Header
            var headerGrid = new Grid
            {
                Padding = new Thickness(0d),
                AutomationId = "HeaderGrid",
                HeightRequest = 66d
            };
            headerGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryWhite");
            nameScope.RegisterName("HeaderGrid", headerGrid);
            if (headerGrid.StyleId == null)
            {
                headerGrid.StyleId = "HeaderGrid";
            }

            var headerTap = new TapGestureRecognizer();
            // The command is bound through TraceListMobileCv's BindingContext to reach the page
            // view model, while the "." parameter passes this row's TdrTrace.
            headerTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.TraceSelectCommand", source: TraceListMobileCv));
            headerTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            headerGrid.GestureRecognizers.Add(headerTap);

            var headerColorBox = new BoxView
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 6d
            };
            // A 6-unit strip in the trace's colour ties the row to its line in the chart; the
            // expanded content repeats the same strip.
            headerColorBox.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Trace.TraceColor"));
            headerGrid.Children.Add(headerColorBox);

            var headerStack = new StackLayout
            {
                Padding = new Thickness(10d, 0d),
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };

            var traceCheckBox = new CustomCheckBox
            {
                AutomationId = "CheckBoxTrace",
                HorizontalOptions = LayoutOptions.Start
            };
            // The handler is attached before the binding, so changes that arrive from
            // Trace.IsVisible also reach OnTraceVisibilityChanged, as long as the value actually
            // changes.
            traceCheckBox.CheckedChanged += OnTraceVisibilityChanged;
            traceCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("Trace.IsVisible"));
            traceCheckBox.SetDynamicResource(VisualElement.StyleProperty, "TdrHeaderCheckBox");
            traceCheckBox.SetDynamicResource(CheckBox.ColorProperty, "SecondaryTitleColor");
            headerStack.Children.Add(traceCheckBox);

            var fileNameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            fileNameLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelFileName");
            // Shows the FileNameTrimmed value, cut at the end if it does not fit.
            fileNameLabel.SetBinding(Label.TextProperty, new Binding("FileNameTrimmed"));
            fileNameLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryTitleColor");
            headerStack.Children.Add(fileNameLabel);

            var actionsStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0d
            };

            var arrowLabel = new Label
            {
                Margin = new Thickness(5d, 0d),
                AutomationId = "LblTraceArrow",
                FontFamily = "TrweIcon",
                FontSize = 20d,
                MinimumWidthRequest = 25d,
                Text = "\uE929",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 25d
            };
            arrowLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTitleColor");
            // The trigger looks up the nearest ancestor Expander and swaps the arrow glyph while
            // IsExpanded is true; the "True" string is compared with the bound value.
            var arrowTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsExpanded", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(Expander))),
                Value = "True"
            };
            arrowTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = "\uE810" });
            arrowLabel.Triggers.Add(arrowTrigger);
            actionsStack.Children.Add(arrowLabel);

            var infoButton = new Button { AutomationId = "BtnInfoTrace" };
            // Unlike the header tap, this command is reached through the TracesList element's
            // BindingContext; the parameter is again the row's TdrTrace.
            infoButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.TraceInfoCommand", source: TracesList));
            infoButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            infoButton.SetDynamicResource(VisualElement.StyleProperty, "BtnTraceInfo");
            infoButton.Text = "\uE93F";
            infoButton.SetDynamicResource(Button.TextColorProperty, "SecondaryTitleColor");
            infoButton.WidthRequest = 35d;
            actionsStack.Children.Add(infoButton);

            var deleteButton = new Button
            {
                Margin = new Thickness(0d),
                Padding = new Thickness(0d),
                AutomationId = "DeleteTraceMobileBtn",
                BackgroundColor = Color.Transparent,
                FontFamily = "TrweIcon",
                FontSize = 20d,
                Text = "\uE816",
                WidthRequest = 38d
            };
            // Uses a Clicked handler rather than a command; DeleteTraceClicked reads the TdrTrace
            // from the button's BindingContext.
            deleteButton.Clicked += DeleteTraceClicked;
            deleteButton.SetDynamicResource(Button.TextColorProperty, "RedBrown");
            // StyleId is filled with the same text as the registered name only when it is still
            // null.
            nameScope.RegisterName("DeleteTraceMobileBtn", deleteButton);
            if (deleteButton.StyleId == null)
            {
                deleteButton.StyleId = "DeleteTraceMobileBtn";
            }
            actionsStack.Children.Add(deleteButton);

            headerStack.Children.Add(actionsStack);
            headerGrid.Children.Add(headerStack);
            expander.Header = headerGrid;

            // Expanded content
            var contentGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var contentColorBox = new BoxView
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 6d
            };
            // Spans both content rows, so the colour strip runs past the details and the events
            // panel.
            Grid.SetRowSpan(contentColorBox, 2);
            contentColorBox.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Trace.TraceColor"));
            contentGrid.Children.Add(contentColorBox);

            // Three caption and value pairs: device in row 0, cable in row 1, Vp in row 2;
            // captions in column 0, values in column 1.
            var detailsGrid = new Grid
            {
                Padding = new Thickness(24d, 16d),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var deviceCaption = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12d,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FormattedText = new FormattedString { Spans = { new Span { Text = AppResources.Device }, new Span { Text = ":" } } }
            };
            deviceCaption.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
            Grid.SetRow(deviceCaption, 0);
            Grid.SetColumn(deviceCaption, 0);
            detailsGrid.Children.Add(deviceCaption);

            var deviceValue = new Label
            {
                FontSize = 12d,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            deviceValue.SetDynamicResource(VisualElement.StyleProperty, "LabelDeviceModel");
            // The value comes from the Device.DummyModelName path on the row's TdrTrace.
            deviceValue.SetBinding(Label.TextProperty, new Binding("Device.DummyModelName"));
            deviceValue.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
            Grid.SetRow(deviceValue, 0);
            Grid.SetColumn(deviceValue, 1);
            detailsGrid.Children.Add(deviceValue);

            var cableCaption = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12d,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FormattedText = new FormattedString { Spans = { new Span { Text = AppResources.Cable }, new Span { Text = ":" } } }
            };
            cableCaption.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
            Grid.SetRow(cableCaption, 1);
            Grid.SetColumn(cableCaption, 0);
            detailsGrid.Children.Add(cableCaption);

            var cableValue = new Label
            {
                FontSize = 12d,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            cableValue.SetBinding(Label.TextProperty, new Binding("Cable.Name"));
            cableValue.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
            Grid.SetRow(cableValue, 1);
            Grid.SetColumn(cableValue, 1);
            detailsGrid.Children.Add(cableValue);

            var vpCaption = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12d,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FormattedText = new FormattedString { Spans = { new Span { Text = AppResources.Vp }, new Span { Text = ":" } } }
            };
            vpCaption.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
            Grid.SetRow(vpCaption, 2);
            Grid.SetColumn(vpCaption, 0);
            detailsGrid.Children.Add(vpCaption);

            var vpValue = new Label
            {
                FontSize = 12d,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            // Shows Cable.DisplayVp, while VpClicked works from the raw Cable.Vp.
            vpValue.SetBinding(Label.TextProperty, new Binding("Cable.DisplayVp"));
            vpValue.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
            Grid.SetRow(vpValue, 2);
            Grid.SetColumn(vpValue, 1);
            detailsGrid.Children.Add(vpValue);

            contentGrid.Children.Add(detailsGrid);

            // Events panel
            var eventsFrame = new Frame
            {
                Margin = new Thickness(18d, 0d, 10d, 18d),
                Padding = new Thickness(10d),
                CornerRadius = 10f,
                VerticalOptions = LayoutOptions.Start
            };
            // The events panel goes in row 1, under the details grid, which stays in the default
            // row 0.
            Grid.SetRow(eventsFrame, 1);
            eventsFrame.SetDynamicResource(Frame.BorderColorProperty, "FrameShadowColor");
            // Each property change of the frame runs EventInfoFramePropertyChanged, which resizes
            // the enclosing expander.
            eventsFrame.PropertyChanged += EventInfoFramePropertyChanged;
            eventsFrame.SetDynamicResource(VisualElement.StyleProperty, "FrameEventList");

            var eventsGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition()
                }
            };

            // The 0.5 : 1 : 1 : 1 : 0.5 star widths match the columns of the event row template,
            // so the headers line up with the checkbox, name, time or distance, details and menu
            // cells. Of 4 stars in total, each narrow column gets one eighth of the width.
            var eventsHeaderGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) }
                }
            };
            eventsHeaderGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryWhite");

            var allEventsCheckBox = new CustomCheckBox
            {
                AutomationId = "CheckBoxEvents",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(allEventsCheckBox, 0);
            // Attached before the binding to Trace.IsAllEventsVisible, so changes to that flag
            // also run OnAllEventsVisibilityChanged when they change the checked state.
            allEventsCheckBox.CheckedChanged += OnAllEventsVisibilityChanged;
            allEventsCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("Trace.IsAllEventsVisible"));
            allEventsCheckBox.SetDynamicResource(CheckBox.ColorProperty, "SecondaryTitleColor");
            eventsHeaderGrid.Children.Add(allEventsCheckBox);

            var nameHeader = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = AppResources.Name,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(nameHeader, 1);
            nameHeader.SetDynamicResource(Label.TextColorProperty, "PrimaryTitleColor");
            eventsHeaderGrid.Children.Add(nameHeader);

            var timeDistanceHeader = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Text = AppResources.TimeDistance,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(timeDistanceHeader, 2);
            timeDistanceHeader.SetDynamicResource(Label.TextColorProperty, "PrimaryTitleColor");
            eventsHeaderGrid.Children.Add(timeDistanceHeader);

            var detailsHeader = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = AppResources.Details,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(detailsHeader, 3);
            detailsHeader.SetDynamicResource(Label.TextColorProperty, "PrimaryTitleColor");
            eventsHeaderGrid.Children.Add(detailsHeader);

            eventsGrid.Children.Add(eventsHeaderGrid);

            var eventsListGrid = new Grid();
            Grid.SetRow(eventsListGrid, 1);
            Grid.SetColumn(eventsListGrid, 0);

            var eventsListStack = new StackLayout { AutomationId = "EventsListStk" };
            // The visibility and details handlers look up this exact name, so renaming it breaks
            // their event-checkbox loops.
            nameScope.RegisterName("EventsListStk", eventsListStack);
            if (eventsListStack.StyleId == null)
            {
                eventsListStack.StyleId = "EventsListStk";
            }
            // BindableLayout creates one child for each item in Trace.Events, so the handlers'
            // loops visit one event row per event.
            eventsListStack.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Trace.Events"));
            eventsListStack.SetDynamicResource(VisualElement.StyleProperty, "EventsListStack");
            // Every event child comes from the shared template that LoadDataTemplate stores.
            BindableLayout.SetItemTemplate(eventsListStack, new DataTemplate(CreateEventItemView));
            eventsListGrid.Children.Add(eventsListStack);

            eventsGrid.Children.Add(eventsListGrid);
            eventsFrame.Content = eventsGrid;
            contentGrid.Children.Add(eventsFrame);

            expander.Content = contentGrid;
            outerGrid.Children.Add(expander);
            itemStack.Children.Add(outerGrid);

            // A 1.8-unit line closes each row; its colour comes from the ListSeparator resource.
            var separator = new BoxView
            {
                HeightRequest = 1.8,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "ListSeparator");
            itemStack.Children.Add(separator);

            return itemStack;
        }

        #region DataTemplate

        /// <summary>
        /// The mobile event row, built once by LoadDataTemplate.
        /// </summary>
        private DataTemplate DataTemplate { get; set; }

        /// <summary>
        /// Needs LoadDataTemplate to have run first; the constructor ensures that by calling it
        /// before any row is built.
        /// </summary>
        private View CreateEventItemView() => (View)DataTemplate.CreateContent();

        /// <summary>
        /// Stores a template whose factory builds a new event row each time it is called; its
        /// BindingContext is a TraceEvent. Colours are read directly from
        /// Application.Current.Resources when a row is created, unlike the dynamic resources of the
        /// trace row, so an existing event row keeps the colours it was built with.
        /// </summary>
        private void LoadDataTemplate()
        {
            DataTemplate = new DataTemplate(() =>
            {
                TapGestureRecognizer showEventDetails = new TapGestureRecognizer();

                Frame eventFrame = new Frame
                {
                    StyleId = "EventInfoFrame",
                    Padding = 0,
                    AutomationId = "EventInfoFrame",
                    BorderColor = Color.Transparent,
                    IsClippedToBounds = true
                };

                // Tapping anywhere on the event frame runs EventExpanderTapped.
                showEventDetails.Tapped += EventExpanderTapped;
                eventFrame.GestureRecognizers.Add(showEventDetails);

                // Same 0.5 : 1 : 1 : 1 : 0.5 star columns as the events header in
                // CreateTraceItemView, so cells line up under their headers.
                Grid grid = new Grid
                {
                    BackgroundColor = (Color) Application.Current
                        .Resources["PrimaryWhite"],
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    RowDefinitions =
                    {
                        new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = new GridLength(.5, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(.5, GridUnitType.Star)}
                    }
                };

                CustomCheckBox visibilityCheckbox = new CustomCheckBox
                {
                    StyleId = "EventVisibilityCheckbox",
                    AutomationId = "EventVisibilityCheckbox",
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Color = (Color) Application.Current
                        .Resources["SecondaryTitleColor"]
                };

                // Bound to the event's IsVisible; OnEventVisibilityChanged then refreshes the
                // chart and updates the trace flags.
                visibilityCheckbox.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsVisible"));
                visibilityCheckbox.CheckedChanged += OnEventVisibilityChanged;
                grid.Children.Add(visibilityCheckbox);

                Label eventTextLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = (Color) Application.Current
                        .Resources["PrimaryTitleColor"],
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                eventTextLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                // The Add(view, column, row) overload places the name in column 1, row 0; the
                // checkbox above keeps the default column 0.
                grid.Children.Add(eventTextLabel, 1, 0);

                Label eventTimeLabel = new Label
                {
                    TextColor = (Color) Application.Current
                        .Resources["PrimaryTitleColor"],
                    Margin = new Thickness(0, 0, 5, 0),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                // The "timeToUnits" converter from the application resources turns
                // TimeToEventAdjusted into display text.
                eventTimeLabel.SetBinding(Label.TextProperty,
                    new Binding("TimeToEventAdjusted", converter: (IValueConverter) Application
                        .Current
                        .Resources["timeToUnits"]));

                grid.Children.Add(eventTimeLabel, 2, 0);

                Switch detailsSwitch = new Switch
                {
                    AutomationId = "DetailsSwitch",
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    ThumbColor = new OnPlatform<Color>
                    {
                        Platforms =
                        {
                            new On
                            {
                                // Only Android gets a thumb colour here; other platforms get no
                                // platform-specific value from this OnPlatform.
                                Platform = new[] {Xamarin.Forms.Device.Android},
                                Value = (Color) Application.Current
                                    .Resources["SecondaryTitleColor"]
                            }
                        }
                    }
                };

                // ShowDetails is bound to the switch, so OnAllEventsDetailsChanged setting it on
                // each model also moves the switches.
                detailsSwitch.SetBinding(Switch.IsToggledProperty,
                    new Binding("ShowDetails"));

                // Toggled only requests a chart refresh; the model value changes through the
                // binding above.
                detailsSwitch.Toggled += DetailsSwitchToggled;
                grid.Children.Add(detailsSwitch, 3, 0);

                Button eventDetailsMenu = new Button
                {
                    AutomationId = "EventsMoreBtn",
                    Margin = new Thickness(0),
                    BackgroundColor = Color.Transparent,
                    FontFamily = "TrweIcon",
                    Padding = 0,
                    Text = "\ue93d",
                    TextColor = (Color) Application.Current
                        .Resources["PrimaryTitleColor"],
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                // The command comes from the TracesList element's BindingContext, and the "."
                // parameter passes the row's TraceEvent.
                eventDetailsMenu.SetBinding(Button.CommandProperty,
                    new Binding("BindingContext.EventsMoreCommand", source: TracesList));
                eventDetailsMenu.SetBinding(Button.CommandParameterProperty, new Binding("."));

                grid.Children.Add(eventDetailsMenu, 4, 0);

                eventFrame.Content = grid;

                // The frame is the row root, so the row's tap gesture and clipping apply to the
                // whole event row.
                return eventFrame;
            });
        }
        #endregion
    }
}
