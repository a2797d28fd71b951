// Stand-in for Mono.Android (Android.Net, Android.Net.Wifi, Android.Locations, Android.Provider): the phone's radios.
// The Wi-Fi radio has ONE network in range, set by a host or test: WifiManager.SetNetworkInRange(ssid, password, gatewayAddress).
// Joining it (ConnectivityManager.RequestNetwork with a WifiNetworkSpecifier, or WifiManager.Connect) succeeds with the right
// SSID and password; ConnectionInfo / DhcpInfo then report the SSID and the gateway (the device's address).
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Android.Net
{
    public enum TransportType { Cellular = 0, Wifi = 1, Ethernet = 3 }
    public enum NetCapability { Internet = 12, NotRestricted = 13, Validated = 16 }

    public class Network
    {
        internal Network(TransportType transport, bool internet) { Transport = transport; HasInternet = internet; }
        internal TransportType Transport { get; }
        internal bool HasInternet { get; }
    }

    public class NetworkCapabilities
    {
        readonly Network _n;
        internal NetworkCapabilities(Network n) { _n = n; }
        public bool HasTransport(TransportType transport) => _n.Transport == transport;
        public bool HasCapability(NetCapability capability) => capability != NetCapability.Internet && capability != NetCapability.Validated || _n.HasInternet;
    }

    public abstract class NetworkSpecifier { }

    public class NetworkRequest
    {
        internal TransportType? Transport;
        internal NetworkSpecifier Specifier;
        public class Builder
        {
            readonly NetworkRequest _r = new NetworkRequest();
            public Builder AddTransportType(TransportType transport) { _r.Transport = transport; return this; }
            public Builder AddCapability(NetCapability capability) => this;
            public Builder RemoveCapability(NetCapability capability) => this;
            public Builder SetNetworkSpecifier(NetworkSpecifier specifier) { _r.Specifier = specifier; return this; }
            public NetworkRequest Build() => _r;
        }
    }

    public class ConnectivityManager
    {
        internal static readonly ConnectivityManager Instance = new ConnectivityManager();
        /// <summary>Whether the phone has Internet through its other networks (mobile data); default true.</summary>
        public static bool InternetAvailable { get; set; } = true;
        static readonly Network Cellular = new Network(TransportType.Cellular, true);

        public Network BoundNetwork { get; private set; }

        public Network ActiveNetwork => InternetAvailable ? Cellular : Wifi.WifiManager.Instance.Joined;
        public Network[] GetAllNetworks() => new[] { InternetAvailable ? Cellular : null, Wifi.WifiManager.Instance.Joined }.Where(n => n != null).ToArray();
        public NetworkCapabilities GetNetworkCapabilities(Network network) => network == null ? null : new NetworkCapabilities(network);
        public bool BindProcessToNetwork(Network network) { BoundNetwork = network; return true; }

        public class NetworkCallback
        {
            public virtual void OnAvailable(Network network) { }
            public virtual void OnUnavailable() { }
            public virtual void OnLost(Network network) { }
        }

        public void RequestNetwork(NetworkRequest request, NetworkCallback callback) => RequestNetwork(request, callback, 0);

        /// <summary>Joins the Wi-Fi the specifier names: OnAvailable on success; OnUnavailable at once on a wrong password,
        /// or after the timeout when the SSID is not in range.</summary>
        public void RequestNetwork(NetworkRequest request, NetworkCallback callback, int timeoutMs)
        {
            var spec = request.Specifier as Wifi.WifiNetworkSpecifier;
            var wifi = Wifi.WifiManager.Instance;
            var network = spec == null ? ActiveNetwork : wifi.Connect(spec.Ssid, spec.Passphrase);
            Task.Run(async () =>
            {
                if (network != null) { callback.OnAvailable(network); return; }
                if (spec != null && !wifi.InRange(spec.Ssid) && timeoutMs > 0) await Task.Delay(timeoutMs);
                callback.OnUnavailable();
            });
        }

        public void UnregisterNetworkCallback(NetworkCallback callback) { }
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
            public Builder SetWpa3Passphrase(string passphrase) { _s.Passphrase = passphrase; return this; }
            public WifiNetworkSpecifier Build() => _s;
        }
    }

    public class WifiInfo
    {
        internal WifiInfo(string ssid, int ip) { SSID = ssid; IpAddress = ip; }
        /// <summary>Quoted, as Android reports it ("\"name\""), or "&lt;unknown ssid&gt;".</summary>
        public string SSID { get; }
        public int IpAddress { get; }
    }

    public class DhcpInfo
    {
        public int IpAddress;
        public int Gateway;
        public int Netmask;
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

        public bool IsWifiEnabled { get; set; } = true;
        internal bool InRange(string ssid) => IsWifiEnabled && ssid != null && ssid == _ssid;

        /// <summary>Joins when SSID and password match; null otherwise.</summary>
        internal Network Connect(string ssid, string password)
        {
            lock (this)
            {
                if (!InRange(ssid) || password != _password) return null;
                return Joined = new Network(Android.Net.TransportType.Wifi, false);
            }
        }

        public bool Disconnect() { Joined = null; return true; }

        static int ToInt(IPAddress a) => a == null ? 0 : BitConverter.ToInt32(a.GetAddressBytes(), 0);
        IPAddress PhoneAddress()
        {
            var b = _gateway.GetAddressBytes();
            b[3] = (byte)(b[3] == 100 ? 101 : 100);
            return new IPAddress(b);
        }

        public WifiInfo ConnectionInfo => Joined == null ? new WifiInfo("<unknown ssid>", 0) : new WifiInfo("\"" + _ssid + "\"", ToInt(PhoneAddress()));
        public DhcpInfo DhcpInfo => Joined == null ? new DhcpInfo() : new DhcpInfo { IpAddress = ToInt(PhoneAddress()), Gateway = ToInt(_gateway), Netmask = ToInt(IPAddress.Parse("255.255.255.0")) };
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
        public const string NetworkProvider = "network";
        public static bool GpsEnabled { get; set; } = true;
        public static bool LocationEnabled { get; set; } = true;
        public bool IsProviderEnabled(string provider) => LocationEnabled && (provider != GpsProvider || GpsEnabled);
        public bool IsLocationEnabled => LocationEnabled;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
        public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public static class Panel
        {
            public const string ActionWifi = "android.settings.panel.action.WIFI";
        }
    }
}
