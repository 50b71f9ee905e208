// Stand-in for the Rssdp library's device locator: sends an M-SEARCH to the SSDP end point and
// raises DeviceAvailable once for each device (by USN) that replies or announces itself alive.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Rssdp.Infrastructure;

namespace Rssdp
{
    public sealed class DiscoveredSsdpDevice
    {
        public string Usn { get; set; }
        public Uri DescriptionLocation { get; set; }
        public string NotificationType { get; set; }
    }

    public sealed class DeviceAvailableEventArgs : EventArgs
    {
        public DeviceAvailableEventArgs(DiscoveredSsdpDevice discoveredDevice, bool isNewlyDiscovered)
        {
            DiscoveredDevice = discoveredDevice;
            IsNewlyDiscovered = isNewlyDiscovered;
        }

        public DiscoveredSsdpDevice DiscoveredDevice { get; }
        public bool IsNewlyDiscovered { get; }
    }

    public sealed class SsdpDeviceLocator : IDisposable
    {
        private readonly ISsdpCommunicationsServer _server;
        private readonly bool _ownsServer;
        private readonly List<DiscoveredSsdpDevice> _devices = new List<DiscoveredSsdpDevice>();
        private readonly CancellationTokenSource _disposed = new CancellationTokenSource();

        public SsdpDeviceLocator() : this(new SsdpCommunicationsServer(new SocketFactory(null)), true)
        {
        }

        public SsdpDeviceLocator(ISsdpCommunicationsServer communicationsServer) : this(communicationsServer, false)
        {
        }

        private SsdpDeviceLocator(ISsdpCommunicationsServer communicationsServer, bool ownsServer)
        {
            _server = communicationsServer ?? throw new ArgumentNullException(nameof(communicationsServer));
            _ownsServer = ownsServer;
            _server.ResponseReceived += Server_ResponseReceived;
            _server.RequestReceived += Server_RequestReceived;
        }

        public event EventHandler<DeviceAvailableEventArgs> DeviceAvailable;

        public void StartListeningForNotifications()
        {
            _server.BeginListeningForBroadcasts();
        }

        public void StopListeningForNotifications()
        {
            _server.StopListeningForBroadcasts();
        }

        /// <summary>
        /// Asks every device for itself and returns those that answered within searchWaitTime,
        /// or by the time this locator is disposed.
        /// </summary>
        public async Task<IEnumerable<DiscoveredSsdpDevice>> SearchAsync(TimeSpan searchWaitTime)
        {
            var ssdp = UdpEndPoint.Ssdp;
            var mx = (int)Math.Max(1, Math.Min(5, searchWaitTime.TotalSeconds));
            var search = $"M-SEARCH * HTTP/1.1\r\nHOST: {ssdp}\r\nMAN: \"ssdp:discover\"\r\nMX: {mx}\r\nST: ssdp:all\r\n\r\n";
            _server.SendMessage(Encoding.UTF8.GetBytes(search), ssdp);
            try
            {
                await Task.Delay(searchWaitTime, _disposed.Token);
            }
            catch (OperationCanceledException)
            {
            }
            lock (_devices)
            {
                return _devices.ToList();
            }
        }

        private void Server_ResponseReceived(object sender, ResponseReceivedEventArgs e)
        {
            if (e.Message.IsSuccessStatusCode)
                Found(e.Message.Headers, "ST");
        }

        private void Server_RequestReceived(object sender, RequestReceivedEventArgs e)
        {
            // Only ssdp:alive is handled here. An ssdp:byebye is ignored, whereas real Rssdp drops
            // the device and raises DeviceUnavailable, an event this stub does not have.
            if (e.Message.Method.Method == "NOTIFY" && Header(e.Message.Headers, "NTS") == "ssdp:alive")
                Found(e.Message.Headers, "NT");
        }

        private void Found(HttpHeaders headers, string typeHeader)
        {
            var usn = Header(headers, "USN");
            if (usn == null || !Uri.TryCreate(Header(headers, "LOCATION"), UriKind.Absolute, out var location))
                return;

            DiscoveredSsdpDevice device;
            lock (_devices)
            {
                // A USN seen once is kept until disposal and is never reported again. Real Rssdp
                // expires devices by their cache lifetime and reports repeat sightings with
                // IsNewlyDiscovered false.
                if (_devices.Any(d => d.Usn == usn))
                    return;
                device = new DiscoveredSsdpDevice { Usn = usn, DescriptionLocation = location, NotificationType = Header(headers, typeHeader) };
                _devices.Add(device);
            }
            DeviceAvailable?.Invoke(this, new DeviceAvailableEventArgs(device, true));
        }

        private static string Header(HttpHeaders headers, string name)
        {
            return headers.TryGetValues(name, out var values) ? values.FirstOrDefault() : null;
        }

        public void Dispose()
        {
            _disposed.Cancel();
            _server.ResponseReceived -= Server_ResponseReceived;
            _server.RequestReceived -= Server_RequestReceived;
            if (_ownsServer)
                _server.Dispose();
        }
    }
}
