/*
 * Contract for reading the current Wi-Fi BSSID, SSID and hidden flag.
 */
namespace MusicCastScheduler.Services
{
    public interface IWifiService
    {
        string GetCurrentBSSID();
        bool GetCurrentIsHidden();
        string GetCurrentSSID();
    }
}
