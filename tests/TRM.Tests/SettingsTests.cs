/*
 * Tests the flyout's settings pages and the Wi-Fi indicator in the main page's title bar. The
 * Wi-Fi tests set which network is in range on WifiManager before Start, and finally move out of
 * range so the indicator's poll does not carry a connection into the next test. Tests of what
 * survives a restart call Start twice on the same root folder, so Preferences and stored files
 * stay. Focus sets IsFocused the way a renderer would, so code that runs on focus loss fires, and
 * Type wraps typing in focus and unfocus.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Locations;
using Android.Net.Wifi;
using Fenberio.TraceViewer.Utilities;
using Fenberio.TraceViewer.Views;
using Prism.Navigation;
using TRM.ContentViews;
using TRM.PopupPages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static TRM.Tests.Phone;

namespace TRM.Tests
{
    /// <summary>
    /// The settings jobs: Wi-Fi, system settings, project settings, the log viewer, tips and help. The device's SFTP
    /// server is the one .ci/sftp-device starts (user "sftp", password $TRM_SFTP_PASSWORD) at the device address 127.0.0.1.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>
        /// The indicator button's text while connected. Tests compare against it and read nothing
        /// else from it.
        /// </summary>
        const string ConnectedIcon = "\ue925";

        [Fact]
        public void WiFiIndicatorJoinsTheDeviceNetworkAndThePollShowsItConnected()
        {
            // The network in range answers with the same password as the device's SFTP server, so
            // the join and the later login both succeed.
            WifiManager.SetNetworkInRange("TRM-Device", SftpPassword, "127.0.0.1");
            Phone.Start();
            // What the indicator was told: on which thread, and whether it was told "connected".
            var told = new List<(bool MainThread, bool Connected)>();
            // Records every change of WifiIconMobile, with the thread it arrived on and whether
            // WifiConnected was true at that moment.
            Phone.Run(() => Phone.Main.PropertyChanged += (s, e) => { if (e.PropertyName == "WifiIconMobile") lock (told) told.Add((MainThread.IsMainThread, Phone.Main.WifiConnected)); });
            // Prism calls OnNavigatedTo on every return to the main page.
            Phone.Run(() => { Phone.Main.OnNavigatedTo(new NavigationParameters()); Phone.Main.OnNavigatedTo(new NavigationParameters()); });
            // The indicator lives in the title view, not in the page body.
            var indicator = Phone.Run(() => Find<Button>(NavigationPage.GetTitleView(Phone.MainPage), "WifiMobileBtn"));
            try
            {
                Tap(indicator);
                var page = Phone.Popup<WiFiSettingPage>();
                Phone.Run(() =>
                {
                    Find<Entry>(page, "WiFiSsidMobileEntry").Text = "TRM-Device";
                    Find<Entry>(page, "PasswordMobileEntry").Text = SftpPassword;
                });
                Tap(Phone.Run(() => Find<Button>(page, "WiFiConnectionMobileBtn")));
                Phone.WaitFor(() => !Phone.Popups.Any());
                // Connecting stores the SSID and password in Preferences.
                Assert.Equal(("TRM-Device", SftpPassword), (Preferences.Get("Ssid", ""), Preferences.Get("Password", "")));

                // After the icon turns connected, 3.5 seconds pass so further poll rounds can
                // report. Then every change must have come on the main thread, and exactly one
                // must say connected.
                Phone.WaitFor(() => indicator.Text == ConnectedIcon);
                Thread.Sleep(3500);
                lock (told)
                {
                    Assert.All(told, t => Assert.True(t.MainThread));
                    Assert.Single(told, t => t.Connected);
                }
                Assert.Empty(Phone.Crashes);
            }
            finally
            {
                // The person walks away from the device, so this page's poll ends disconnected.
                WifiManager.SetNetworkInRange("elsewhere", "-", "10.9.8.7");
                // Waiting here keeps the next test from starting while still connected.
                Phone.WaitFor(() => indicator.Text != ConnectedIcon);
            }
        }

        [Fact]
        public void WiFiSettingsRefuseLocationOffEmptyFieldsAndADeviceThatRefusesThePassword()
        {
            // The radio accepts this password, but it is not the SFTP password, so the device
            // refuses it after the join.
            WifiManager.SetNetworkInRange("TRM-Device", "radio-only-pw", "127.0.0.1");
            Phone.Start();
            var indicator = Phone.Run(() => Find<Button>(NavigationPage.GetTitleView(Phone.MainPage), "WifiMobileBtn"));
            try
            {
                // Location off: the alert's Allow opens the location settings instead of the Wi-Fi page.
                LocationManager.LocationEnabled = false;
                // With location off, the indicator shows an alert first. Confirm taps Allow, which
                // must start the location settings screen.
                Tap(indicator);
                Confirm();
                Phone.WaitFor(() => global::Android.App.Activity.StartedIntents.Any(i => i.Intent.Action == global::Android.Provider.Settings.ActionLocationSourceSettings));
                Phone.WaitFor(() => !Phone.Popups.Any());
            }
            finally
            {
                // Restored in finally, so a failing assertion cannot leave location off for later
                // tests.
                LocationManager.LocationEnabled = true;
            }

            Tap(indicator);
            var page = Phone.Popup<WiFiSettingPage>();
            var ssid = Phone.Run(() => Find<Entry>(page, "WiFiSsidMobileEntry"));
            var password = Phone.Run(() => Find<Entry>(page, "PasswordMobileEntry"));
            var connect = Phone.Run(() => Find<Button>(page, "WiFiConnectionMobileBtn"));
            // An empty SSID: Connect stays off and nothing is joined or stored.
            Phone.Run(() => password.Text = "radio-only-pw");
            Tap(connect);
            Assert.False(Phone.Run(() => connect.IsEnabled));
            Assert.Equal(new Page[] { page }, Phone.Run(() => Phone.Popups.ToArray()));
            Assert.Equal("", Preferences.Get("Password", ""));

            // The radio joins, but the device refuses the password: the poll clears it and stays disconnected.
            Phone.Run(() => ssid.Text = "TRM-Device");
            Tap(connect);
            Phone.WaitFor(() => !Phone.Popups.Any());
            // The default "x" means a missing key never passes. The poll has to store an empty
            // password, and it has up to 15 seconds to do so.
            Phone.WaitFor(() => Preferences.Get("Password", "x") == "", 15);
            Assert.NotEqual(ConnectedIcon, Phone.Run(() => indicator.Text));
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void SystemSettingsRedrawGraphAndListsInTheNewUnitsAndKeepThemAfterARestart()
        {
            // A root of its own, reused by the second Start, so the settings outlive the restart.
            var root = Directory.CreateTempSubdirectory("trm-settings-").FullName;
            Phone.Start(root: root);
            var row = LoadFeeder();
            // Before the change, the first event's time label is in nanoseconds.
            var time = Phone.Run(() => EventTimes(row).First());
            Assert.EndsWith(" ns", Phone.Run(() => time.Text));
            var graph = Phone.Run(() => Phone.MainPage.FindByName<GraphPage>("DetailGraphMobile"));
            Phone.WaitFor(() => graph.LastSnapshot != null);
            var before = Phone.Run(() => graph.LastSnapshot);

            FlyoutMenu(3);
            var page = Phone.Popup<SystemSettingPage>();
            Tap(Phone.Run(() => Find<RadioButton>(page, "FeetRadio")));
            Phone.Run(() => Find<Switch>(page, "GridlinesSwitch").IsToggled = false);
            // Below the least count: the entry takes 5 when it loses focus.
            Type(Phone.Run(() => Find<Entry>(page, "XLabelCountEntry")), "3");
            // The trace row's label is redrawn in feet.
            Phone.WaitFor(() => time.Text == "3.4 ft");
            // A new snapshot object means the graph repainted.
            Phone.WaitFor(() => graph.LastSnapshot != before);

            // The second launch reuses the root, so feet, gridlines off and the count of 5 must
            // read back on the page.
            Phone.Start(root: root);
            FlyoutMenu(3);
            page = Phone.Popup<SystemSettingPage>();
            Assert.Equal((true, false, "5"), Phone.Run(() => (Find<RadioButton>(page, "FeetRadio").IsChecked, Find<Switch>(page, "GridlinesSwitch").IsToggled, Find<Entry>(page, "XLabelCountEntry").Text)));
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void ProjectSettingsRefuseAVpOutOfRangeAndHandTheVpAndNotesToTheProject()
        {
            Phone.Start();
            var cell = LoadFeeder();
            FlyoutMenu(2);
            var page = Phone.Popup<ProjectSettingPage>();
            var entry = Phone.Run(() => Find<TRM.Controls.OutlinedEntryControl>(page, "VpMobileEntry"));
            var save = Phone.Run(() => Find<Button>(page, "SaveMobileBtn"));
            // 1.5 is out of range while the entry has focus. The border turns PrimaryColor and
            // Save is disabled.
            Phone.Run(() => { Focus(entry, true); entry.Text = "1.5"; });
            Assert.Equal((Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"], Phone.Run(() => entry.BorderColor));
            Assert.False(Phone.Run(() => save.IsEnabled));

            // 0.75 is accepted on leaving the entry. Switching units then rewrites it: 0.75 ×
            // 299.792458 m/µs gives 224.8443, shown as 224.844.
            Phone.Run(() => { entry.Text = "0.75"; Focus(entry, false); });
            Tap(Phone.Run(() => Find<RadioButton>(page, "MetrePerNanoSecondRadio")));
            Assert.Equal("224.844", Phone.Run(() => entry.Text));
            Phone.Run(() =>
            {
                Find<Editor>(page, "ProjectNotesFloatingInput").Text = "Feeder run 3";
                Find<Editor>(page, "HeaderNotesFloatingInput").Text = "Site A";
                Find<Editor>(page, "FooterNotesFloatingInput").Text = "Checked by J";
            });
            // Saving closes the page and hands the three notes to the current project.
            Tap(save);
            Phone.WaitFor(() => !Phone.Popups.Any());

            var project = Phone.Run(() => TRM.Models.ProjectManager.Current.Project);
            Assert.Equal(("Feeder run 3", "Site A", "Checked by J"), (project.ProjectNotes, project.HeaderNotes, project.FooterNotes));
            // The trace row shows the new Vp, and the viewport's unit name carries m/µs.
            Phone.WaitFor(() => cell.Descendants().OfType<Label>().Any(l => l.Text == "224.844"));
            Assert.Contains("224.844 m/µs", Phone.Run(() => TraceUtil.Viewport.UnitsName));
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void LogPageListsTheStoredRowsAndDownloadWritesThemToDownloads()
        {
            Phone.Start();
            FlyoutMenu(3);
            var settings = Phone.Popup<SystemSettingPage>();
            // The log viewer opens from the system settings page.
            Tap(Phone.Run(() => Find<Button>(settings, "OpenLogsBtn")));
            var page = Phone.Popup<LogPage>();
            var list = Phone.Run(() => Find<StackLayout>(page, "LogItemList"));
            // An "App Launched" row is stored at launch, so it is there to wait for.
            Phone.WaitFor(() => list.Descendants().OfType<Label>().Any(l => l.Text == "App Launched"));

            // Download writes a single file to the public Downloads folder. Its name is log_ plus
            // a date and time, and its body is the rows as JSON.
            Tap(Phone.Run(() => Find<Button>(page, "DownloadBtn")));
            var downloads = global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryDownloads).Path;
            var file = Assert.Single(Directory.GetFiles(downloads));
            Assert.Matches(@"^log_\d{4}-\d\d-\d\d \d\d_\d\d_\d\d\.log$", Path.GetFileName(file));
            var rows = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Fenberio.TraceViewer.DbModels.LogDataModel>>(File.ReadAllText(file));
            // The launch row appears under the "App Status" title with exactly one log entry.
            Assert.Contains(rows, r => r.LogTitle == "App Status" && r.Logs.Single().Value == "App Launched");
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void ClosedTipStaysHiddenAfterARestartUntilSystemSettingsTurnTipsOn()
        {
            // One root for both launches, so the closed tip's state is kept.
            var root = Directory.CreateTempSubdirectory("trm-settings-").FullName;
            Phone.Start(root: root);
            var tip = Phone.Run(() => Phone.MainPage.Descendants().OfType<CalloutView>().Single());
            Assert.True(Phone.Run(() => tip.IsVisible));
            // Closing the tip with its cross hides it at once.
            Tap(Phone.Run(() => Find<Button>(tip, "BtnCalloutCross")));
            Assert.False(Phone.Run(() => tip.IsVisible));

            Phone.Start(root: root);
            tip = Phone.Run(() => Phone.MainPage.Descendants().OfType<CalloutView>().Single());
            // After the restart the tip stays hidden, and the tips switch in system settings reads
            // off.
            Assert.False(Phone.Run(() => tip.IsVisible));
            FlyoutMenu(3);
            var settings = Phone.Popup<SystemSettingPage>();
            var tips = Phone.Run(() => Find<Switch>(settings, "TipsSwitch"));
            Assert.False(Phone.Run(() => tips.IsToggled));
            // Turning tips on shows the same tip again without a restart.
            Phone.Run(() => tips.IsToggled = true);
            Assert.True(Phone.Run(() => tip.IsVisible));
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void ShellFooterLinkAndHelpPageOpenTheWebAddressInTheBrowser()
        {
            Phone.Start();
            // Opened addresses are counted first, so only the two from this test are compared.
            var opened = Browser.Opened.Count;
            // The tap gesture sits on the label's parent, so the parent is tapped.
            Tap(Phone.Run(() => (View)Find<Label>(Phone.Shell.Flyout, "LblMobileAppLink").Parent));
            Phone.Run(() => Phone.Main.HelpSettingCommand.Execute(null));
            var help = Phone.Popup<HelpSettingPage>();
            var link = Phone.Run(() => Find<Label>(help, "LblApplicationLink"));
            Tap(link);
            var url = "http://" + Phone.Run(() => link.Text) + "/";
            // The shell footer and the help page must each open the same address once.
            Phone.WaitFor(() => Browser.Opened.Count == opened + 2);
            Assert.Equal(new[] { url, url }, Browser.Opened.Skip(opened).Select(u => u.ToString()));
            Assert.Empty(Phone.Crashes);
        }

        // ---- the person's side ----

        static void Focus(VisualElement element, bool focused) =>
            ((IVisualElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);

        /// <summary>Focuses the entry, types the text and leaves the entry.</summary>
        static void Type(Entry entry, string text) => Phone.Run(() => { Focus(entry, true); entry.Text = text; Focus(entry, false); });

        /// <summary>Adds feeder.tdr through the trace list's add button and returns its row.</summary>
        static Cell LoadFeeder()
        {
            AddThroughTraceList("traces/feeder.tdr");
            // The trace list is the main page's single ListView. Its last templated cell is the
            // newly added trace's row.
            return Phone.Run(() => ((ITemplatedItemsView<Cell>)Phone.MainPage.Descendants().OfType<ListView>().Single()).TemplatedItems.Last());
        }

        /// <summary>The time/distance labels of the trace row's events.</summary>
        static IEnumerable<Label> EventTimes(Cell row) =>
            row.Descendants().OfType<Label>().Where(l => l.Text != null && (l.Text.EndsWith(" ns") || l.Text.EndsWith(" m") || l.Text.EndsWith(" ft")));
    }
}
