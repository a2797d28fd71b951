using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using Android.Provider;
using Android.Text.Format;
using Common;
using Common.DependencyServiceInterfaces;
using TRM.Droid.Constants;

[assembly: Xamarin.Forms.Dependency(typeof(TRM.Droid.Services.NetworkService))]
namespace TRM.Droid.Services
{
    /// <summary>
    /// Joins the device's Wi-Fi and reports the joined network. StatusId: 200 joined, 401 refused (wrong
    /// password), 408 not found within the timeout.
    /// </summary>
    public class NetworkService : INetworkService
    {
        const int TimeoutMs = 10000;

        public Task<NetworkDataModel> GetNetworkInfo()
        {
            var wifi = (WifiManager)global::Android.App.Application.Context.GetSystemService(Context.WifiService);
            var dhcp = wifi.DhcpInfo;
            return Task.FromResult(new NetworkDataModel
            {
                StatusId = 200,
                // Android reports the SSID in quotes.
                Ssid = wifi.ConnectionInfo.SSID.Trim('"'),
                IpAddress = Formatter.FormatIpAddress(dhcp.IpAddress),
                GatewayAddress = Formatter.FormatIpAddress(dhcp.Gateway)
            });
        }

        public Task<NetworkDataModel> ConnectWifi(string ssid, string password)
        {
            var connectivity = (ConnectivityManager)global::Android.App.Application.Context.GetSystemService(Context.ConnectivityService);
            var specifier = new WifiNetworkSpecifier.Builder().SetSsid(ssid).SetWpa2Passphrase(password).Build();
            var request = new NetworkRequest.Builder().AddTransportType(TransportType.Wifi).SetNetworkSpecifier(specifier).Build();
            var callback = new JoinCallback(connectivity, ssid);
            connectivity.RequestNetwork(request, callback, TimeoutMs);
            return callback.Result.Task;
        }

        public Task OpenWifiSetting()
        {
            MainActivity.Instance.StartActivityForResult(new Intent(Settings.ActionWifiSettings), RequestCodeConstants.OpenWifiSettingRequestCode);
            return Task.CompletedTask;
        }

        class JoinCallback : ConnectivityManager.NetworkCallback
        {
            readonly ConnectivityManager connectivity;
            readonly string ssid;
            readonly DateTime started = DateTime.Now;
            public readonly TaskCompletionSource<NetworkDataModel> Result = new TaskCompletionSource<NetworkDataModel>();

            public JoinCallback(ConnectivityManager connectivity, string ssid)
            {
                this.connectivity = connectivity;
                this.ssid = ssid;
            }

            public override void OnAvailable(Network network)
            {
                // The device's network has no Internet, so the app's traffic (SFTP) is bound to it.
                connectivity.BindProcessToNetwork(network);
                Result.TrySetResult(new NetworkDataModel { StatusId = 200, Ssid = ssid });
            }

            // Called at once when the network refuses the join (wrong password), or when the timeout
            // ends the search for a network that is not in range.
            public override void OnUnavailable()
            {
                var timedOut = (DateTime.Now - started).TotalMilliseconds >= TimeoutMs / 2;
                Result.TrySetResult(new NetworkDataModel { StatusId = timedOut ? 408 : 401, Ssid = ssid });
            }
        }
    }
}
