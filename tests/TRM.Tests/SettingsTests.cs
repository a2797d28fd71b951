using System;
using System.Collections.Generic;
using System.Linq;
using Android.Net.Wifi;
using TRM.PopupPages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;

namespace TRM.Tests
{
    public class SettingsTests
    {
        readonly ITestOutputHelper _out;
        public SettingsTests(ITestOutputHelper o) { _out = o; }

        static T Find<T>(Element root, string automationId) where T : VisualElement
        {
            var stack = new Stack<Element>(new[] { root });
            while (stack.Count > 0)
            {
                var e = stack.Pop();
                if (e is T t && t.AutomationId == automationId) return t;
                foreach (var c in ((IElementController)e).LogicalChildren) stack.Push(c);
            }
            throw new InvalidOperationException(automationId + " not found");
        }

        static void Tap(Button b) => Phone.Run(() => b.SendClicked());

        static IEnumerable<Element> All(Element root)
        {
            var stack = new Stack<Element>(new[] { root });
            while (stack.Count > 0)
            {
                var e = stack.Pop();
                yield return e;
                foreach (var c in ((IElementController)e).LogicalChildren) stack.Push(c);
            }
        }

        static void TapView(View view) => Phone.Run(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));

        static void Menu(int id)
        {
            var shell = (TRM.ViewModels.ShellPageMobileViewModel)Phone.Run(() => Phone.Shell.BindingContext);
            Phone.Run(() => shell.NavigateCommand.Execute(shell.FlyoutItems.Single(i => i.Id == id)));
        }

        static void Type(Entry entry, string text) => Phone.Run(() =>
        {
            ((IVisualElementController)entry).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            entry.Text = text;
            ((IVisualElementController)entry).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        });

        [Fact]
        public void Explore()
        {
            var root = System.IO.Directory.CreateTempSubdirectory("trm-settings-").FullName;
            Phone.Start(root: root);
            Phone.Run(() =>
            {
                ((IFlyoutPageController)Phone.Shell).DetailBounds = new Rectangle(Point.Zero, Xamarin.Forms.Platform.Android.HeadlessPlatform.ScreenSize);
                Phone.Shell.ForceLayout();
            });
            FilePicker.Enqueue(Phone.Data("traces/feeder.tdr"));
            Phone.Run(() => Find<Button>(Phone.MainPage, "AddTraceUwpBtn").SendClicked());
            Phone.WaitFor(() => Fenberio.TraceViewer.Models.TraceManager.Current.Traces.Count == 1);
            var lv = Phone.Run(() => Phone.MainPage.Descendants().OfType<ListView>().Single());
            var cell = Phone.Run(() => ((ITemplatedItemsView<Cell>)lv).TemplatedItems[0]);
            var graph = Phone.Run(() => Phone.MainPage.FindByName<Fenberio.TraceViewer.Views.GraphPage>("DetailGraphMobile"));
            Phone.WaitFor(() => graph.LastSnapshot != null);
            var before = Phone.Run(() => graph.LastSnapshot);
            Menu(3);
            var page = Phone.Popup<SystemSettingPage>();
            TapView(Phone.Run(() => Find<RadioButton>(page, "FeetRadio")));
            Phone.Run(() => Find<Switch>(page, "GridlinesSwitch").IsToggled = false);
            Type(Phone.Run(() => Find<Entry>(page, "XLabelCountEntry")), "7");
            System.Threading.Thread.Sleep(1500);
            _out.WriteLine(string.Join("\n", Phone.Run(() => cell.Descendants().OfType<Label>().Select(l => "'" + l.Text + "'").ToArray())));
            _out.WriteLine((before != Phone.Run(() => graph.LastSnapshot)) + " " + Preferences.Get("Units", "") + Preferences.Get("ShowGridlines", true) + Preferences.Get("XLabelCount", 0));
            Phone.Start(root: root);
            Menu(3);
            page = Phone.Popup<SystemSettingPage>();
            _out.WriteLine(Phone.Run(() => Find<RadioButton>(page, "FeetRadio").IsChecked + " " + Find<Switch>(page, "GridlinesSwitch").IsToggled + " " + Find<Entry>(page, "XLabelCountEntry").Text));
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void WiFiWrong()
        {
            WifiManager.SetNetworkInRange("TRM-device", "right-password", "127.0.0.1");
            Phone.Start();
            Tap(Phone.Run(() => Find<Button>(NavigationPage.GetTitleView(Phone.MainPage), "WifiMobileBtn")));
            var page = Phone.Popup<WiFiSettingPage>();
            Phone.Run(() =>
            {
                Find<Entry>(page, "WiFiSsidMobileEntry").Text = "TRM-device";
                Find<Entry>(page, "PasswordMobileEntry").Text = "wrong-password";
            });
            Tap(Phone.Run(() => Find<Button>(page, "WiFiConnectionMobileBtn")));
            var msg = Phone.Popup<ImportMessagePage>();
            _out.WriteLine(Phone.Run(() => Find<Label>(msg, "MessageMobileLbl").Text));
            _out.WriteLine(string.Join(",", Phone.Run(() => Phone.Popups.Select(p => p.GetType().Name).ToArray())));
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void WiFi()
        {
            var password = Environment.GetEnvironmentVariable("TRM_SFTP_PASSWORD") ?? "device-pw1";
            WifiManager.SetNetworkInRange("TRM-device", password, "127.0.0.1");
            Phone.Start();
            Tap(Phone.Run(() => Find<Button>(NavigationPage.GetTitleView(Phone.MainPage), "WifiMobileBtn")));
            var page = Phone.Popup<WiFiSettingPage>();
            Phone.Run(() =>
            {
                Find<Entry>(page, "WiFiSsidMobileEntry").Text = "TRM-device";
                Find<Entry>(page, "PasswordMobileEntry").Text = password;
            });
            Tap(Phone.Run(() => Find<Button>(page, "WiFiConnectionMobileBtn")));
            Phone.WaitFor(() => !Phone.Popups.Any());
            _out.WriteLine(Preferences.Get("Ssid", "") + " " + Preferences.Get("Password", ""));
            Phone.WaitFor(() => Phone.Main.WifiConnected, 15);
            Assert.Empty(Phone.Crashes);
        }
    }
}
