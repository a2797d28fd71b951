using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Common.GlobalFlags;
using Fenberio.TraceViewer.DbModels;
using Fenberio.TraceViewer.Utilities;
using TRM.Events;
using TRM.ViewModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RemoteFilesPageViewModel = TRM.ViewModels.RemoteFilesPageViewModel;

namespace TRM.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RemoteFilesPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public RemoteFilesPage()
        {
            InitializeComponent();

            if (DeviceInfo.Idiom == DeviceIdiom.Desktop)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }
            else
            {
                BackgroundColor = Color.Transparent;
                NavigationPage.SetHasNavigationBar(this, true);

                if (Device.RuntimePlatform == "iOS")
                {
                    HasSystemPadding = false;
                }
            }

            // The handler is attached only when a view model is already bound at construction
            // time. A BindingContext assigned later gets no toast subscription.
            if (BindingContext is RemoteFilesPageViewModel remoteFilePageViewModel)
            {
                remoteFilePageViewModel.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName.Equals("ShowToastMessage"))
                    {
                        ShowToast();
                    }
                };
            }
        }

        /// <summary>
        /// async void override: exceptions thrown after the first await are not observed by any
        /// caller. On UWP and macOS this waits until the page becomes visible before returning.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Cleared on every appearance so a blocked back press from an earlier showing does not
            // carry over to this one.
            ClsGlobalFlags.controlPopBackFlag = false;
            if (Device.RuntimePlatform == "UWP" || Device.RuntimePlatform == "macOS")
            {
                await Task.Run(() =>
                {
                    // This loop runs on a pool thread and only exits once IsVisible is true, so
                    // the button may receive Focus several times before it stops. If the page
                    // never becomes visible, the loop never ends.
                    while (!IsVisible)
                    {
                        Task.Delay(50).Wait();
                        // Focus touches a view, so it is posted to the main thread rather than
                        // called from the pool thread.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            ImportFilesBtn.Focus();
                        });
                    }
                });
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            (BindingContext as RemoteFilesPageViewModel)?.PublishMenuSelectionChangeEvent(
                new MenuSelectionChangeEventData { MenuId = 1 });
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is RemoteFilesPageViewModel remoteFilesPageViewModel)
            {
                // Returning true consumes the hardware back press, so the popup stays open while
                // any file is selected. The flag records that the press was blocked.
                if (remoteFilesPageViewModel.FileIsSelected())
                {
                    ClsGlobalFlags.controlPopBackFlag = true;
                    return true;
                }

                ClsGlobalFlags.controlPopBackFlag = false;
            }

            return base.OnBackButtonPressed();
        }

        private void ShowToast()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Runs on the main thread, and the toast is shown half a second after the
                    // property change.
                    await Task.Delay(500);
                    var toastMessage = new SnackBarOptions
                    {
                        MessageOptions = new MessageOptions()
                        {
                            Message = "File Imported Successfully",
                            Foreground = (Color)Application.Current.Resources["PrimaryWhite"],
                            Font = Font.SystemFontOfSize(16),
                            Padding = new Thickness(20),
                        },
                        Duration = TimeSpan.FromMilliseconds(1000),
                        CornerRadius = new Thickness(4),
                        BackgroundColor = (Color)Application.Current.Resources["ToastBackgroundColor"],
                    };

                    await this.showToast.DisplaySnackBarAsync(toastMessage);
                }
                catch (Exception ex)
                {
                    // Failures are logged rather than rethrown, because an exception escaping an
                    // async lambda posted to the main thread would go unobserved.
                    var logData = new LogDataModel()
                    {
                        LogTitle = "Show Toast in File on TV220 Error",
                        LogDate = DateTime.Now,
                        Logs = new List<Logs>()
                        {
                            new Logs() { Key = "Status:", Value = "Failed", StatusId = 401 },
                            new Logs() { Key = "Exception:", Value = ex.Message, StatusId = 401 },
                        },
                    };
                    LogUtil.AddLog(logData);
                }
            });
        }

        private void CheckBoxCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            (BindingContext as RemoteFilesPageViewModel)?.CheckAllData();
        }

        private async void NavBarRemoteFilesBackTapped(object sender, EventArgs e)
        {
            if (BindingContext is RemoteFilesPageViewModel remoteFilesPageViewModel)
            {
                // The back-arrow tap mirrors OnBackButtonPressed: with a selection it only sets
                // the flag and leaves the popup open.
                if (remoteFilesPageViewModel.FileIsSelected())
                {
                    ClsGlobalFlags.controlPopBackFlag = true;
                }
                else
                {
                    ClsGlobalFlags.controlPopBackFlag = false;
                    await remoteFilesPageViewModel.CloseRemoteFiles();
                }
            }
        }
    }
}
