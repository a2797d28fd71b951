/*
 * Code-behind for the main trace page. It picks the desktop or mobile graph pair by platform,
 * switches between the chart and event bodies with fades, and toggles a full-screen state by
 * hiding the navigation bar and status bar together. It also adjusts the layout when the page
 * changes between landscape and portrait. It exports the graphs to PDF when the view model sets
 * ExportPdf to true; once the export finishes, successfully or not, it clears that flag so the
 * export can run again. Failed or cancelled exports are recorded through LogUtil, and on some
 * paths an alert popup is shown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.DependencyServiceInterfaces;
using Fenberio.TraceViewer.DbModels;
using Fenberio.TraceViewer.Models;
using Fenberio.TraceViewer.PopupPages;
using Fenberio.TraceViewer.Utilities;
using Prism.Navigation;
using TRM.Utilities;
using TRM.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;
using TRM.Models;
using Common.Localizations;
using Xamarin.Essentials;
using Device = Xamarin.Forms.Device;

namespace TRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Last size handled by OnSizeAllocated. Both start at 0, so the first real allocation
        /// always counts as a change.
        /// </summary>
        private double _Width;
        private double _Height;

        public MainPage()
        {
            InitializeComponent();

            // Every platform other than UWP and macOS uses the mobile layout: the full graphs
            // drive the mobile detail graph, and the chart view starts visible with the event
            // view hidden.
            if (Device.RuntimePlatform != "UWP" && Device.RuntimePlatform != "macOS")
            {
                // On mobile, both full graphs share DetailGraphMobile as their zoom target, so
                // zooming either one updates the same detail graph.
                this.FullGraph.ZoomGraph = this.FullGraphMobile.ZoomGraph = this.DetailGraphMobile;
                this.TraceBody.IsVisible = true;
                this.EventBody.IsVisible = false;
            }
            else
            {
                this.FullGraph.ZoomGraph = this.DetailGraph;
            }

            // The ExportPdf subscription is made only if a MainPageViewModel is already the
            // binding context when the constructor runs.
            MainPageViewModel vm = this.BindingContext as MainPageViewModel;

            if (vm != null)
            {
                vm.PropertyChanged += async (sender, args) =>
                {
                    if (args.PropertyName.Equals("ExportPdf"))
                    {
                        // The handler also fires when ExportPDFFile sets the flag back to false;
                        // this check keeps that reset from starting a second export.
                        if (vm.ExportPdf)
                        {
                            await ExportPDFFile();
                        }
                    }
                };
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // On mobile, the maximize glyph is synced to the current navigation-bar state each
            // time the page appears, using the same two glyphs as the maximizeMinimizeTab toggle.
            // Desktop platforms always hide the bar.
            if (Device.RuntimePlatform != "UWP" && Device.RuntimePlatform != "macOS")
            {
                if (NavigationPage.GetHasNavigationBar(this))
                {
                    this.MaxMinLbl.Text = "\ue914";
                }
                else
                {
                    this.MaxMinLbl.Text = "\ue915";
                }
                NavigationPage.SetIconColor(this, (Color)Application.Current.Resources["PrimaryColor"]);
            }
            else
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            ExitAlertUtil.ShowExitAlert();

            // Returning true consumes the back press, so the page is not popped; only the exit
            // alert acts on it.
            return true;
        }

        protected override async void OnSizeAllocated(double width, double height)
        {
            // Repeated allocations of the same size skip the layout work, but the base call and
            // ChangeStatusProperty still run.
            if (width != _Width || height != _Height)
            {
                _Width = width;
                _Height = height;
                // A square size counts as mobile mode. In landscape, the empty-status labels get a
                // horizontal margin of a quarter of the width; at a width of 1200 that is 300 on
                // each side.
                if (width > height)
                {
                    //DesktopMode
                    this.MaximizeMinimizeTab.IsVisible = true;
                    this.TraceEmptyStatus.Margin = this.EventEmptyStatus.Margin = new Thickness(width / 4, 0);
                }
                else
                {
                    //MobileMode
                    this.MaximizeMinimizeTab.IsVisible = false;
                    this.TraceEmptyStatus.Margin = this.EventEmptyStatus.Margin = new Thickness(26, 0);

                    // This await is inside the portrait branch, so in that case
                    // base.OnSizeAllocated and ChangeStatusProperty run only after the 100 ms
                    // delay. The method is async void, so the caller does not wait for it.
                    await Task.Delay(100);
                    // Leaving full-screen in portrait restores the navigation bar, the status bar
                    // and the glyph together, matching the un-maximize branch of TabKeyPressed.
                    if (!NavigationPage.GetHasNavigationBar(this))
                    {
                        NavigationPage.SetHasNavigationBar(this, true);
                        DependencyService.Get<IStatusBarService>().ShowStatusBar(true);
                        this.MaxMinLbl.Text = "\ue914";
                    }
                }
            }

            base.OnSizeAllocated(width, height);
            DeviceUtil.ChangeStatusProperty(width, height);
        }

        private void TabKeyPressed(object sender, EventArgs e)
        {
            // Tabs are told apart by the ClassId of the tapped Frame. Any other ClassId does
            // nothing beyond the PublishPopupEvent call.
            Frame frame = sender as Frame;
            MainPageViewModel vm = this.BindingContext as MainPageViewModel;

            if (vm != null)
            {
                // This runs before every tab action, including unknown tabs; the switch itself is
                // queued on the main thread.
                vm.PublishPopupEvent(false, false);

                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    switch (frame.ClassId)
                    {
                        case "traceTab":
                            if (this.TraceBody.IsVisible == false)
                            {
                                // Without traces, the chart body is not shown, but UpdateView is
                                // still called whenever the chart body was hidden.
                                if (TraceManager.Current.Traces.Count > 0)
                                {
                                    vm.IsSelectAllVisible = false;
                                    vm.IsTraceBodyVisible = true;
                                    vm.ChartTabFrameColor = (Color)Application.Current.Resources["PrimaryColor"];
                                    vm.EventTabFrameColor = (Color)Application.Current.Resources["PrimaryTextColor"];

                                    this.TraceBody.IsVisible = true;

                                    // The incoming body is made visible before it fades in. The
                                    // outgoing body fades to 0.01 and is then hidden, and the next
                                    // switch fades it back to 1.
                                    await this.TraceBody.FadeTo(1, 100, Easing.SinInOut);
                                    await this.EventBody.FadeTo(0.01, 100, Easing.SinInOut);

                                    this.EventBody.IsVisible = false;
                                }

                                vm.UpdateView();
                            }

                            break;
                        case "eventTab":
                            // Unlike the trace tab, the event tab does nothing at all when there
                            // are no traces.
                            if (this.EventBody.IsVisible == false && TraceManager.Current.Traces.Count > 0)
                            {
                                vm.IsSelectAllVisible = true;
                                vm.IsTraceBodyVisible = false;
                                vm.ChartTabFrameColor = (Color)Application.Current.Resources["PrimaryTextColor"];
                                vm.EventTabFrameColor = (Color)Application.Current.Resources["PrimaryColor"];

                                this.EventBody.IsVisible = true;

                                await this.EventBody.FadeTo(1, 100, Easing.SinInOut);
                                await this.TraceBody.FadeTo(0.01, 100, Easing.SinInOut);

                                this.TraceBody.IsVisible = false;
                            }
                            break;
                        case "maximizeMinimizeTab":
                            // Maximizing hides the navigation bar and the status bar together;
                            // restoring shows both again, so their states stay paired.
                            if (NavigationPage.GetHasNavigationBar(this))
                            {
                                this.MaxMinLbl.Text = "\ue915";
                                NavigationPage.SetHasNavigationBar(this, false);
                                DependencyService.Get<IStatusBarService>().ShowStatusBar(false);
                            }
                            else
                            {
                                this.MaxMinLbl.Text = "\ue914";
                                NavigationPage.SetHasNavigationBar(this, true);
                                DependencyService.Get<IStatusBarService>().ShowStatusBar(true);
                            }
                            break;
                        case "addTab":
                            await vm.ShowMenuForMobile();
                            break;
                        default:
                            break;
                    }
                });
            }
        }

        private void ResetGraphScaleClicked(object sender, EventArgs e)
        {
            MainPageViewModel vm = this.BindingContext as MainPageViewModel;

            if (vm != null)
            {
                vm.PublishPopupEvent(false, false);

                // The mobile detail graph's scale is reset before UpdateTraces redraws the traces.
                this.DetailGraphMobile.ResetScale();

                vm.UpdateTraces();
            }
        }

        /// <summary>
        /// The log model is filled only when an export fails or is cancelled; a successful export
        /// adds no log entry.
        /// </summary>
        private async Task ExportPDFFile()
        {
            LogDataModel logModel = new LogDataModel();
            logModel.LogTitle = "Save PDF File";
            logModel.LogDate = DateTime.Now;
            List<Logs> logs = new List<Logs>();
            // On UWP, the PDF is built from the desktop graph pair and exported next to the
            // project file with no naming dialog.
            if (Device.RuntimePlatform == "UWP")
            {
                MemoryStream stream = new MemoryStream();
                PDFUtil.GetPDF(stream, this.DetailGraph, this.FullGraph);
                string projectFilePath = ProjectManager.Current?.Project?.ProjectFilePath;

                if (projectFilePath != null && projectFilePath.EndsWith(ProjectManager.ProjectFileExtension))
                {
                    // A project path ending in the project extension loses exactly that many
                    // trailing characters and gets the PDF extension instead. A null path, or any
                    // other ending, is passed to Export unchanged.
                    projectFilePath = projectFilePath.Substring(0, projectFilePath.Length - ProjectManager.ProjectFileExtension.Length) + PDFUtil.PDFFileExtension;
                }

                string newFile = await DependencyService.Get<IpdfFilePickerService>().Export(projectFilePath, stream.ToArray(), true);
                // A null result means the file was not saved. The log and the alert are both
                // written only when a CustomAlertPage can be opened, so a failure at a time when
                // it cannot open is not recorded.
                if (newFile == null && Fenberio.TraceViewer.Utilities.PageUtil.CanPopupPageOpen(nameof(CustomAlertPage)))
                {
                    logs.Add(new Logs
                    {
                        Key = "Status:",
                        Value = "Unsuccessful",
                        StatusId = 401
                    });

                    logs.Add(new Logs
                    {
                        Key = "Error:",
                        Value = "PDF was not saved.",
                        StatusId = 401
                    });
                    logModel.Logs = logs;
                    LogUtil.AddLog(logModel);
                    CustomAlertData customAlertData = new CustomAlertData()
                    {
                        Title = AppResources.PDFPrintError,
                        Message = AppResources.PDFWasNotSaved,
                        CancelText = AppResources.OK,
                        IsMessageBox = true
                    };
                    await Application.Current.MainPage.Navigation.PushPopupAsync(new CustomAlertPage(customAlertData));
                }
            }
            else
            {
                MemoryStream stream = new MemoryStream();
                // The mobile path renders the mobile graph pair. The whole save flow runs only if
                // a CustomAlertPageMobile can be opened; otherwise the PDF is built but not
                // exported.
                PDFUtil.GetPDF(stream, this.DetailGraphMobile, this.FullGraphMobile);
                if (Fenberio.TraceViewer.Utilities.PageUtil.CanPopupPageOpen(nameof(CustomAlertPageMobile)))
                {
                    // The default file name is a fixed prefix followed by the current local time
                    // as year-month-day and hours_minutes_seconds. Underscores separate the time
                    // parts, so the name contains no colons.
                    string postfix = "TRM Report " + DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss");
                    string path = await new CustomAlertPageMobile(new CustomAlertData()
                    {
                        Title = AppResources.SaveAsPdf,
                        Message = AppResources.SavePdfFileMessage,
                        ConfirmText = AppResources.Save,
                        CancelText = AppResources.Cancel,
                        NewEntryText = postfix,
                        FileExtension = ".pdf",
                        IsDisplayAlert = false
                    }, true, 1).Show();

                    // The naming dialog returns the string "false" when the user cancels. A cancel
                    // is logged but shows no alert.
                    if (path.Equals("false"))
                    {
                        logs.Add(new Logs
                        {
                            Key = "Status:",
                            Value = "Unsuccessful",
                            StatusId = 401
                        });

                        logs.Add(new Logs
                        {
                            Key = "Error:",
                            Value = "Canceled by user.",
                            StatusId = 401
                        });
                        logModel.Logs = logs;
                        LogUtil.AddLog(logModel);
                    }
                    else if (await DependencyService.Get<IpdfFilePickerService>().Export(path, stream.ToArray(), true) == null)
                    {
                        logs.Add(new Logs
                        {
                            Key = "Status:",
                            Value = "Unsuccessful",
                            StatusId = 401
                        });

                        logs.Add(new Logs
                        {
                            Key = "Error:",
                            Value = AppResources.PDFWasNotSaved,
                            StatusId = 401
                        });
                        logModel.Logs = logs;
                        LogUtil.AddLog(logModel);

                        CustomAlertData customAlertData = new CustomAlertData()
                        {
                            Title = AppResources.PDFPrintError,
                            Message = AppResources.PDFWasNotSaved,
                            ConfirmText = null,
                            CancelText = AppResources.Cancel,
                            NewEntryText = null,
                            IsDisplayAlert = true
                        };
                        // The failure alert is shown with the same mobile popup type, this time as
                        // a plain message with only a cancel button.
                        await new CustomAlertPageMobile(customAlertData, false, 1).Show();
                    }
                }
            }

            MainPageViewModel vm = this.BindingContext as MainPageViewModel;

            if (vm != null)
            {
                // Resetting the flag lets a later true value trigger another export. It runs after
                // every outcome above, including cancel and failure.
                vm.ExportPdf = false;
            }
        }
    }
}
