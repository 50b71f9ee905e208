// Stand-in for Xamarin.Essentials Connectivity: read from this machine's network interfaces. A phone
// joined to a Wi-Fi network is what WIFI_SSID names, so a set WIFI_SSID counts as a Wi-Fi profile.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public enum ConnectionProfile { Unknown, Bluetooth, Cellular, Ethernet, WiFi }

    public static class Connectivity
    {
        static IEnumerable<NetworkInterface> Up =>
            NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);

        public static NetworkAccess NetworkAccess
        {
            get
            {
                var up = Up.ToList();
                if (up.Count == 0)
                    return NetworkAccess.None;
                // Any interface with a gateway counts as Internet here; Xamarin.Essentials takes
                // NetworkAccess from the platform's own connectivity state.
                return up.Any(n => n.GetIPProperties().GatewayAddresses.Count > 0) ? NetworkAccess.Internet : NetworkAccess.Local;
            }
        }

        public static IEnumerable<ConnectionProfile> ConnectionProfiles
        {
            get
            {
                var profiles = new List<ConnectionProfile>();
                foreach (var type in Up.Select(n => n.NetworkInterfaceType).Distinct())
                {
                    if (type == NetworkInterfaceType.Wireless80211)
                        profiles.Add(ConnectionProfile.WiFi);
                    else if (type == NetworkInterfaceType.Ethernet || type == NetworkInterfaceType.GigabitEthernet)
                        profiles.Add(ConnectionProfile.Ethernet);
                }
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("WIFI_SSID")) && !profiles.Contains(ConnectionProfile.WiFi))
                    profiles.Add(ConnectionProfile.WiFi);
                return profiles;
            }
        }
    }
}
