using System.Threading.Tasks;

namespace Common.DependencyServiceInterfaces
{
    public interface INetworkService
    {
        Task<NetworkDataModel> GetNetworkInfo();
        /// <summary>
        /// StatusId of the result: 200 connected, 401 wrong password, 408 timed out.
        /// </summary>
        Task<NetworkDataModel> ConnectWifi(string ssid, string password);
        Task OpenWifiSetting();
    }
}
