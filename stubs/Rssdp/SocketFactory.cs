// Stand-in for the Rssdp library's socket factory: IPv4 UDP sockets bound to the given local
// address (any address when none is given).
using System;
using System.Net;
using System.Net.Sockets;
using Rssdp.Infrastructure;

namespace Rssdp
{
    public sealed class SocketFactory : ISocketFactory
    {
        private readonly IPAddress _localAddress;

        public SocketFactory(string ipAddress)
        {
            _localAddress = string.IsNullOrEmpty(ipAddress) ? IPAddress.Any : IPAddress.Parse(ipAddress);
        }

        public DeviceNetworkType DeviceNetworkType => DeviceNetworkType.IPv4;

        public IUdpSocket CreateUdpSocket(int localPort)
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.Bind(new IPEndPoint(_localAddress, localPort));
            return new UdpSocket(socket);
        }

        public IUdpSocket CreateUdpMulticastSocket(int multicastTimeToLive, int localPort)
        {
            if (multicastTimeToLive < 0 || multicastTimeToLive > 255)
                throw new ArgumentOutOfRangeException(nameof(multicastTimeToLive));

            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.Bind(new IPEndPoint(IPAddress.Any, localPort));
            socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership,
                new MulticastOption(IPAddress.Parse(UdpEndPoint.Ssdp.IPAddress), _localAddress));
            socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, multicastTimeToLive);
            return new UdpSocket(socket);
        }
    }
}
