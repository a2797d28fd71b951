namespace TRM.Utilities
{
    /// <summary>
    /// The saved Wi-Fi network of the device: its SSID (also used as the SFTP host) and password.
    /// </summary>
    public class NetworkInfo
    {
        public string SSID { get; set; }

        public string Password { get; set; }
    }
}
