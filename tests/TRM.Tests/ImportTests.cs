/*
 * Runs the device import end to end through the Phone helper. The first test joins the device's
 * Wi-Fi from the settings popup, lists its files over SFTP, imports both into the app's TRWe
 * folder and opens one onto the graph. The second test starts with a stale stored password and
 * checks the failure path: the settings popup with its error, a snack bar, the cleared password
 * and a single SFTP error log.
 */
using System.IO;
using System.Linq;
using Android.Net.Wifi;
using Fenberio.TraceViewer.Models;
using Fenberio.TraceViewer.Utilities;
using TRM.PopupPages;
using TRM.ViewModels;
using Xamarin.Essentials;
using Xamarin.CommunityToolkit.Extensions;
using Xunit;

namespace TRM.Tests
{
    /// <summary>
    /// Import from the device over SFTP, against the local server that .ci/sftp-device starts (user "sftp", password
    /// $TRM_SFTP_PASSWORD, folder /tdr/ holding tests/data/device/span-a.tdr and span-b.tdr).
    /// </summary>
    public class ImportTests
    {
        const string Ssid = "TRM-Device";

        /// <summary>
        /// Opens flyout entry 5, waits for the RemoteFilesPage popup and returns its view model,
        /// read inside Phone.Run.
        /// </summary>
        static RemoteFilesPageViewModel OpenFilesOnDevice()
        {
            Phone.FlyoutMenu(5);
            Phone.WaitFor(() => Phone.Popups.OfType<RemoteFilesPage>().Any());
            return Phone.Run(() => (RemoteFilesPageViewModel)Phone.Popups.OfType<RemoteFilesPage>().Single().BindingContext);
        }

        [Fact]
        public void DeviceFilesAreListedImportedIntoTRWeAndOpenedOntoTheGraph()
        {
            Phone.Start(() =>
            {
                // As in a new process: no traces left by an earlier test (TraceManager needs a started app).
                if (Xamarin.Forms.Application.Current != null) TraceManager.Current.Traces.Clear();
                // Puts the device's network within reach, with its password and the SFTP server's
                // loopback address.
                WifiManager.SetNetworkInRange(Ssid, Phone.SftpPassword, "127.0.0.1");
            });
            Phone.Run(() => Phone.Main.WiFiSettingCommand.Execute(null));
            var wifi = (WiFiSettingPageViewModel)Phone.Popup<WiFiSettingPage>().BindingContext;
            Phone.Run(() => { wifi.Ssid = Ssid; wifi.Password = Phone.SftpPassword; wifi.ConnectWifiCommand.Execute(null); });
            Phone.WaitFor(() => Phone.Main.WifiConnected);

            var files = OpenFilesOnDevice();
            Phone.WaitFor(() => files.Traces.Count == 2);
            // The names are sorted before comparing, so the listing order does not matter.
            Assert.Equal(new[] { "span-a.tdr", "span-b.tdr" }, Phone.Run(() => files.Traces.Select(t => t.Name).OrderBy(n => n).ToArray()));

            Phone.Run(() =>
            {
                // Every listed file is selected before the import command, so both are imported.
                foreach (var trace in files.Traces.ToList()) files.TapSelectFile.Execute(trace);
                files.RemoteImportCommand.Execute(null);
            });
            var trwe = Path.Combine(global::Android.App.Application.Context.GetExternalFilesDir(null).AbsolutePath, "TRWe");
            foreach (var name in new[] { "span-a.tdr", "span-b.tdr" })
            {
                // Each file must land in TRWe with the same text as its copy in the test data.
                Phone.WaitFor(() => File.Exists(Path.Combine(trwe, name)) && File.ReadAllText(Path.Combine(trwe, name)) == File.ReadAllText(Phone.Data("device/" + name)));
            }

            // Waits until AllowAction is true again and the file list is the topmost popup, so the
            // open starts from a settled page.
            Phone.WaitFor(() => files.AllowAction && Phone.Popups.Last() is RemoteFilesPage);
            var offMainThread = false;
            // Records whether any property change of the list's view model is raised off the main
            // thread from here on.
            Phone.Run(() => files.PropertyChanged += (s, e) => offMainThread |= !MainThread.IsMainThread);
            Phone.Run(() => files.TapCommandOpen.Execute(files.Traces.Single(t => t.Name == "span-b.tdr")));
            Phone.WaitFor(() => !Phone.Popups.Any() && Phone.Main.GraphVisibility && files.AllowAction);
            Assert.Equal("Cable span-b", Phone.Run(() => TraceManager.Current.Traces.Single().Cable.Name));
            // Still two files, so opening a trace adds nothing to TRWe.
            Assert.Equal(2, Directory.GetFiles(trwe).Length);
            Assert.False(offMainThread);

            // The device's key was kept on the first connection; another device answering at its address lists nothing.
            Phone.Run(() => Preferences.Set("HostKey:127.0.0.1", "another device's key"));
            files = OpenFilesOnDevice();
            Phone.WaitFor(() => files.ShowNotConnectedStatus && !files.IsBusy);
            Assert.Empty(Phone.Run(() => files.Traces.ToList()));
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void AWrongPasswordSendsThePersonBackToTheWiFiSettingsAndIsForgotten()
        {
            // Connected on an earlier run; the device has since been given a new password, which the phone has joined with.
            Phone.Start(() =>
            {
                WifiManager.SetNetworkInRange(Ssid, Phone.SftpPassword, "127.0.0.1");
                // Joins the network with the current password directly through the Android network
                // service, while the stored password stays the old one.
                new TRM.Droid.Services.NetworkService().ConnectWifi(Ssid, Phone.SftpPassword).Wait();
                Preferences.Set("Ssid", Ssid);
                Preferences.Set("Password", "old-password");
                Preferences.Set("IsConnected", true);
            });

            var files = OpenFilesOnDevice();
            var wifi = (WiFiSettingPageViewModel)Phone.Popup<WiFiSettingPage>().BindingContext;
            Assert.True(Phone.Run(() => wifi.ShowPasswordError));
            // The snack bar text is the localized InvalidPassword message followed by the SSID in
            // double quotes.
            Phone.WaitFor(() => VisualElementExtension.Shown.Contains(Common.Localizations.AppResources.InvalidPassword + " \"" + Ssid + "\""));
            Assert.True(Phone.Run(() => files.ShowNotConnectedStatus && !files.Traces.Any()));
            // Gives "" and not the default "?", so the password is kept as an empty string rather
            // than removed.
            Assert.Equal("", Preferences.Get("Password", "?"));

            var sftpErrors = Phone.Run(() => LogUtil.GetLogs()).Where(l => l.LogTitle == "SFTP Connection Error").ToList();
            // Exactly one SFTP error log is written, and it carries both the server's denial and
            // the SSID.
            var failure = Assert.Single(sftpErrors);
            Assert.Contains(failure.Logs, l => l.Value == "Permission denied (password).");
            Assert.Contains(failure.Logs, l => l.Key == "SSID:" && l.Value == Ssid);
            Assert.Empty(Phone.Crashes);
        }
    }
}
