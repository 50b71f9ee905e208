// Stand-in for a network speaker (the YamahaExtendedControl HTTP API and SSDP discovery),
// used because no real speaker exists here. Answers SSDP M-SEARCH requests for the stand-in speakers.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace Speaker
{
    public class SsdpResponder : IDisposable
    {
        private static readonly string[] Answered =
        {
            "ssdp:all", "upnp:rootdevice", "urn:schemas-upnp-org:device:MediaRenderer:1"
        };

        private readonly IPEndPoint endpoint;
        private readonly List<StandInSpeaker> speakers;
        private Socket socket;
        private CancellationTokenSource cancel;

        public SsdpResponder(IPEndPoint endpoint, IEnumerable<StandInSpeaker> speakers)
        {
            this.endpoint = endpoint;
            this.speakers = speakers.ToList();
        }

        // From SSDP_ENDPOINT ("host:port"), default the standard multicast group.
        public static IPEndPoint ConfiguredEndpoint()
        {
            string text = Environment.GetEnvironmentVariable("SSDP_ENDPOINT");
            return string.IsNullOrWhiteSpace(text) ? new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900) : IPEndPoint.Parse(text.Trim());
        }

        public void Start()
        {
            var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                byte first = endpoint.Address.GetAddressBytes()[0];
                if (first >= 224 && first <= 239)
                {
                    s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    s.Bind(new IPEndPoint(IPAddress.Any, endpoint.Port));
                    s.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(endpoint.Address));
                }
                else
                {
                    s.Bind(endpoint);
                }
            }
            catch
            {
                s.Dispose();
                throw;
            }
            socket = s;
            cancel = new CancellationTokenSource();
            _ = ReceiveLoop(s, cancel.Token);
        }

        public void Dispose()
        {
            cancel?.Cancel();
            socket?.Dispose();
            socket = null;
        }

        private async Task ReceiveLoop(Socket s, CancellationToken token)
        {
            var buffer = new byte[8192];
            while (!token.IsCancellationRequested)
            {
                try
                {
                    var got = await s.ReceiveFromAsync(buffer, new IPEndPoint(IPAddress.Any, 0), token);
                    var sender = (IPEndPoint)got.RemoteEndPoint;
                    string st = SearchTarget(Encoding.UTF8.GetString(buffer, 0, got.ReceivedBytes));
                    if (st == null)
                    {
                        continue;
                    }
                    // Replies go out at once, one per speaker for whatever ST was asked. A real
                    // SSDP device waits a random delay of up to MX seconds before it answers.
                    foreach (var speaker in speakers)
                    {
                        await s.SendToAsync(Encoding.ASCII.GetBytes(Reply(speaker, st)), sender, token);
                    }
                    StandInSpeaker.Log($"[SSDP {endpoint}] M-SEARCH ST={st} from {sender}: answered for {speakers.Count} speaker(s)");
                }
                catch (Exception) when (token.IsCancellationRequested)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                    // A reply that could not be sent, or an ICMP error from an earlier one: keep listening.
                }
            }
        }

        // The ST of an M-SEARCH that should be answered, or null.
        private static string SearchTarget(string datagram)
        {
            var lines = datagram.Split("\r\n");
            if (lines[0].Trim() != "M-SEARCH * HTTP/1.1")
            {
                return null;
            }
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
            }
            string st = headers.GetValueOrDefault("ST");
            bool discover = headers.GetValueOrDefault("MAN")?.Trim('"') == "ssdp:discover";
            return discover && Answered.Contains(st, StringComparer.OrdinalIgnoreCase) ? st : null;
        }

        private static string Reply(StandInSpeaker speaker, string st)
        {
            var uuid = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(speaker.Name + "@" + speaker.Address)));
            return "HTTP/1.1 200 OK\r\n" +
                "CACHE-CONTROL: max-age=1800\r\n" +
                "EXT:\r\n" +
                $"LOCATION: http://{speaker.Address}/MediaRenderer/desc.xml\r\n" +
                "SERVER: Linux/1.0 UPnP/1.0 Speaker-StandIn/1.0\r\n" +
                $"ST: {st}\r\n" +
                $"USN: uuid:{uuid}::{st}\r\n" +
                "\r\n";
        }
    }
}
