// Stand-in for Mono.Android (Android.Net, Android.Net.Wifi, Android.Locations, Android.Provider): the phone's radios.
// The Wi-Fi radio has ONE network in range, set by a host or test: WifiManager.SetNetworkInRange(ssid, password, gatewayAddress).
// Joining it (ConnectivityManager.RequestNetwork with a WifiNetworkSpecifier, or WifiManager.Connect) succeeds with the right
// SSID and password; ConnectionInfo / DhcpInfo then report the SSID and the gateway (the device's address).
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Android.Net
{
    public enum TransportType { Wifi = 1 }
    public enum NetCapability { Internet = 12 }

    public class Network
    {
        internal Network(bool internet) { HasInternet = internet; }
        internal bool HasInternet { get; }
    }

    public class NetworkCapabilities
    {
        readonly Network _n;
        internal NetworkCapabilities(Network n) { _n = n; }
        public bool HasCapability(NetCapability capability) => capability != NetCapability.Internet || _n.HasInternet;
    }

    public abstract class NetworkSpecifier { }

    public class NetworkRequest
    {
        internal NetworkSpecifier Specifier;
        public class Builder
        {
            readonly NetworkRequest _r = new NetworkRequest();
            public Builder AddTransportType(TransportType transport) => this;
            public Builder SetNetworkSpecifier(NetworkSpecifier specifier) { _r.Specifier = specifier; return this; }
            public NetworkRequest Build() => _r;
        }
    }

    public class ConnectivityManager
    {
        internal static readonly ConnectivityManager Instance = new ConnectivityManager();
        /// <summary>The phone's mobile data, which has Internet.</summary>
        static readonly Network Cellular = new Network(true);

        public Network[] GetAllNetworks() => new[] { Cellular, Wifi.WifiManager.Instance.Joined }.Where(n => n != null).ToArray();
        public NetworkCapabilities GetNetworkCapabilities(Network network) => network == null ? null : new NetworkCapabilities(network);
        public bool BindProcessToNetwork(Network network) => true;

        public class NetworkCallback
        {
            public virtual void OnAvailable(Network network) { }
            public virtual void OnUnavailable() { }
        }

        /// <summary>Joins the Wi-Fi the specifier names: OnAvailable on success; OnUnavailable at once on a wrong password,
        /// or after the timeout when the SSID is not in range.</summary>
        public void RequestNetwork(NetworkRequest request, NetworkCallback callback, int timeoutMs)
        {
            var spec = (Wifi.WifiNetworkSpecifier)request.Specifier;
            var wifi = Wifi.WifiManager.Instance;
            var network = wifi.Connect(spec.Ssid, spec.Passphrase);
            Task.Run(async () =>
            {
                if (network != null) { callback.OnAvailable(network); return; }
                if (!wifi.InRange(spec.Ssid) && timeoutMs > 0) await Task.Delay(timeoutMs);
                callback.OnUnavailable();
            });
        }
    }
}

namespace Android.Net.Wifi
{
    public class WifiNetworkSpecifier : NetworkSpecifier
    {
        internal string Ssid, Passphrase;
        public class Builder
        {
            readonly WifiNetworkSpecifier _s = new WifiNetworkSpecifier();
            public Builder SetSsid(string ssid) { _s.Ssid = ssid; return this; }
            public Builder SetWpa2Passphrase(string passphrase) { _s.Passphrase = passphrase; return this; }
            public WifiNetworkSpecifier Build() => _s;
        }
    }

    public class WifiInfo
    {
        internal WifiInfo(string ssid) { SSID = ssid; }
        /// <summary>Quoted, as Android reports it ("\"name\""), or "&lt;unknown ssid&gt;".</summary>
        public string SSID { get; }
    }

    public class DhcpInfo
    {
        public int IpAddress;
        public int Gateway;
    }

    public class WifiManager
    {
        internal static readonly WifiManager Instance = new WifiManager();
        string _ssid, _password;
        IPAddress _gateway;
        internal Network Joined { get; private set; }

        /// <summary>Places the one Wi-Fi network the radio can see (a host or test calls this).</summary>
        public static void SetNetworkInRange(string ssid, string password, string gatewayAddress)
        {
            lock (Instance)
            {
                Instance._ssid = ssid; Instance._password = password; Instance._gateway = IPAddress.Parse(gatewayAddress);
                Instance.Joined = null;
            }
        }

        internal bool InRange(string ssid) => ssid != null && ssid == _ssid;

        /// <summary>Joins when SSID and password match; null otherwise.</summary>
        internal Network Connect(string ssid, string password)
        {
            lock (this)
            {
                if (!InRange(ssid) || password != _password) return null;
                return Joined = new Network(false);
            }
        }

        static int ToInt(IPAddress a) => a == null ? 0 : BitConverter.ToInt32(a.GetAddressBytes(), 0);
        IPAddress PhoneAddress()
        {
            var b = _gateway.GetAddressBytes();
            b[3] = (byte)(b[3] == 100 ? 101 : 100);
            return new IPAddress(b);
        }

        public WifiInfo ConnectionInfo => new WifiInfo(Joined == null ? "<unknown ssid>" : "\"" + _ssid + "\"");
        public DhcpInfo DhcpInfo => Joined == null ? new DhcpInfo() : new DhcpInfo { IpAddress = ToInt(PhoneAddress()), Gateway = ToInt(_gateway) };
    }
}

namespace Android.Text.Format
{
    public static class Formatter
    {
        public static string FormatIpAddress(int ipv4) => new System.Net.IPAddress(BitConverter.GetBytes(ipv4)).ToString();
    }
}

namespace Android.Locations
{
    /// <summary>Location providers; on by default, settable by a host or test.</summary>
    public class LocationManager
    {
        internal static readonly LocationManager Instance = new LocationManager();
        public const string GpsProvider = "gps";
        public static bool LocationEnabled { get; set; } = true;
        public bool IsProviderEnabled(string provider) => LocationEnabled;
        public bool IsLocationEnabled => LocationEnabled;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
        public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";
    }
}
