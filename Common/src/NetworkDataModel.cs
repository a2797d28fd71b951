/*
 * Carries a network status code along with SSID, IP and gateway address strings.
 */
namespace Common
{
    public class NetworkDataModel
    {
        public int StatusId { get; set; }
        public string Ssid { get; set; }
        public string IpAddress { get; set; }
        public string GatewayAddress { get; set; }
    }
}
