/*
 * Reports the connected Wi-Fi network's BSSID, SSID and hidden-SSID flag. Each call reads a new
 * ConnectionInfo from the WifiManager of the application context, so values reflect the connection
 * at call time and no Activity context is needed.
 */
using Android.Content;
using Android.Net.Wifi;
using MusicCastScheduler.Models;
using MusicCastScheduler.Services;

namespace MusicCastScheduler.Droid.Base.Services
{
    public class WifiService : IWifiService
    {
        public string GetCurrentBSSID()
        {
            WifiManager wifi = (WifiManager)Android.App.Application.Context.GetSystemService(Context.WifiService);
            var info = wifi.ConnectionInfo;
            return info.BSSID;

        }

        public bool GetCurrentIsHidden()
        {
            WifiManager wifi = (WifiManager)Android.App.Application.Context.GetSystemService(Context.WifiService);
            var info = wifi.ConnectionInfo;
            return info.HiddenSSID;
        }

        public string GetCurrentSSID()
        {
            WifiManager wifi = (WifiManager)Android.App.Application.Context.GetSystemService(Context.WifiService);
            var info = wifi.ConnectionInfo;
            return info.SSID;
        }
    }
}
