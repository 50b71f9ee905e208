// Stand-in for the Rssdp library's UDP plumbing (the app carries only part of Rssdp as source, and
// Rssdp is not served here): end points, received data and the socket over System.Net.Sockets.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Rssdp.Infrastructure
{
    public sealed class UdpEndPoint
    {
        public string IPAddress { get; set; }
        public int Port { get; set; }

        /// <summary>
        /// The SSDP end point from the SSDP_ENDPOINT setting ("host:port"), by default the
        /// standard multicast group 239.255.255.250:1900.
        /// </summary>
        public static UdpEndPoint Ssdp
        {
            get
            {
                var text = Environment.GetEnvironmentVariable("SSDP_ENDPOINT");
                if (string.IsNullOrEmpty(text))
                    text = "239.255.255.250:1900";
                var colon = text.LastIndexOf(':');
                return new UdpEndPoint { IPAddress = text.Substring(0, colon), Port = int.Parse(text.Substring(colon + 1)) };
            }
        }

        public override string ToString() => IPAddress + ":" + Port;
    }

    public sealed class ReceivedUdpData
    {
        public byte[] Buffer { get; set; }
        public int ReceivedBytes { get; set; }
        public UdpEndPoint ReceivedFrom { get; set; }
    }

    internal sealed class UdpSocket : IUdpSocket
    {
        private readonly Socket _socket;

        public UdpSocket(Socket socket)
        {
            _socket = socket;
        }

        public async Task<ReceivedUdpData> ReceiveAsync()
        {
            var buffer = new byte[8192];
            var result = await _socket.ReceiveFromAsync(new ArraySegment<byte>(buffer), SocketFlags.None, new IPEndPoint(System.Net.IPAddress.Any, 0));
            var from = (IPEndPoint)result.RemoteEndPoint;
            return new ReceivedUdpData { Buffer = buffer, ReceivedBytes = result.ReceivedBytes, ReceivedFrom = new UdpEndPoint { IPAddress = from.Address.ToString(), Port = from.Port } };
        }

        public void SendTo(byte[] messageData, UdpEndPoint endPoint)
        {
            _socket.SendTo(messageData, new IPEndPoint(System.Net.IPAddress.Parse(endPoint.IPAddress), endPoint.Port));
        }

        public void Dispose()
        {
            _socket.Dispose();
        }
    }
}
