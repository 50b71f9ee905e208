// Stand-in for the Rssdp library's communications server: sends SSDP messages from a unicast
// socket, listens on it for replies and, when the SSDP end point is a multicast group, on the
// group for notifications; each datagram is parsed as an HTTP message and raised as an event.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;

namespace Rssdp.Infrastructure
{
    public sealed class RequestReceivedEventArgs : EventArgs
    {
        public RequestReceivedEventArgs(HttpRequestMessage message, UdpEndPoint receivedFrom)
        {
            Message = message;
            ReceivedFrom = receivedFrom;
        }

        public HttpRequestMessage Message { get; }
        public UdpEndPoint ReceivedFrom { get; }
    }

    public sealed class ResponseReceivedEventArgs : EventArgs
    {
        public ResponseReceivedEventArgs(HttpResponseMessage message, UdpEndPoint receivedFrom)
        {
            Message = message;
            ReceivedFrom = receivedFrom;
        }

        public HttpResponseMessage Message { get; }
        public UdpEndPoint ReceivedFrom { get; }
    }

    public sealed class SsdpCommunicationsServer : ISsdpCommunicationsServer
    {
        private readonly ISocketFactory _socketFactory;
        private readonly int _localPort;
        private IUdpSocket _sendSocket;
        private IUdpSocket _broadcastSocket;

        public SsdpCommunicationsServer(ISocketFactory socketFactory) : this(socketFactory, 0)
        {
        }

        public SsdpCommunicationsServer(ISocketFactory socketFactory, int localPort)
        {
            _socketFactory = socketFactory ?? throw new ArgumentNullException(nameof(socketFactory));
            _localPort = localPort;
        }

        public event EventHandler<RequestReceivedEventArgs> RequestReceived;
        public event EventHandler<ResponseReceivedEventArgs> ResponseReceived;

        public bool IsShared { get; set; }
        public int UdpSendCount { get; set; } = 1;
        public TimeSpan UdpSendDelay { get; set; } = TimeSpan.FromMilliseconds(100);
        public DeviceNetworkType DeviceNetworkType => _socketFactory.DeviceNetworkType;

        /// <summary>
        /// Notifications only arrive on a multicast group; a unicast SSDP end point has none to
        /// listen to.
        /// </summary>
        public void BeginListeningForBroadcasts()
        {
            var ssdp = UdpEndPoint.Ssdp;
            // The group is joined only for a multicast end point: a first octet of 224 to 239 has
            // top bits 1110, so shifting it right by 4 gives 14. Rssdp itself always joins its
            // multicast group.
            if (_broadcastSocket == null && IPAddress.Parse(ssdp.IPAddress).GetAddressBytes()[0] >> 4 == 14)
            {
                _broadcastSocket = _socketFactory.CreateUdpMulticastSocket(4, ssdp.Port);
                Listen(_broadcastSocket);
            }
        }

        public void StopListeningForBroadcasts()
        {
            _broadcastSocket?.Dispose();
            _broadcastSocket = null;
        }

        public void StopListeningForResponses()
        {
            _sendSocket?.Dispose();
            _sendSocket = null;
        }

        /// <summary>
        /// Replies come back to the socket the message left from, so it is listened to from its
        /// first use.
        /// </summary>
        public void SendMessage(byte[] messageData, UdpEndPoint destination)
        {
            if (_sendSocket == null)
            {
                _sendSocket = _socketFactory.CreateUdpSocket(_localPort);
                Listen(_sendSocket);
            }
            for (int i = 0; i < UdpSendCount; i++)
            {
                if (i > 0)
                    Thread.Sleep(UdpSendDelay);
                _sendSocket.SendTo(messageData, destination);
            }
        }

        private async void Listen(IUdpSocket socket)
        {
            try
            {
                while (true)
                {
                    Dispatch(await socket.ReceiveAsync());
                }
            }
            catch (Exception)
            {
                // The socket was closed.
            }
        }

        private void Dispatch(ReceivedUdpData data)
        {
            var lines = Encoding.UTF8.GetString(data.Buffer, 0, data.ReceivedBytes).Split(new[] { "\r\n" }, StringSplitOptions.None);
            var start = lines[0].Split(' ');
            if (start.Length < 3)
                return;

            HttpHeaders headers;
            if (start[0].StartsWith("HTTP/"))
            {
                var response = new HttpResponseMessage((HttpStatusCode)int.Parse(start[1]));
                headers = response.Headers;
                ReadHeaders(lines, headers);
                ResponseReceived?.Invoke(this, new ResponseReceivedEventArgs(response, data.ReceivedFrom));
            }
            else
            {
                var request = new HttpRequestMessage(new HttpMethod(start[0]), (Uri)null);
                headers = request.Headers;
                ReadHeaders(lines, headers);
                RequestReceived?.Invoke(this, new RequestReceivedEventArgs(request, data.ReceivedFrom));
            }
        }

        private static void ReadHeaders(string[] lines, HttpHeaders headers)
        {
            foreach (var line in lines.Skip(1).Where(l => l.Contains(':')))
            {
                var colon = line.IndexOf(':');
                headers.TryAddWithoutValidation(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
            }
        }

        public void Dispose()
        {
            StopListeningForBroadcasts();
            StopListeningForResponses();
        }
    }
}
