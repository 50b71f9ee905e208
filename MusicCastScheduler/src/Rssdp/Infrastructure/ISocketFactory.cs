using System;

namespace Rssdp.Infrastructure
{
    /// <summary>
    /// Defines methods and properties required by a type to act as the main abstraction layer between RSSDP and the platform specific implementation of sockets.
    /// </summary>
    /// <remarks>
    /// <para>
    /// RSSDP was built to allow for multiple socket implementations on different platforms and with different APIs. This is the interface all those 
    /// plugin implementations must implement to be usable by RSSDP.
    /// </para> 
    /// <para>Implementations need only provide access to UDP sockets since RSSDP does not use any other types of socket.</para>
    /// </remarks>
    public interface ISocketFactory
    {
        /// <summary>
        /// Returns a new UDP socket that is a member of the UDP multicast group for the address family provided by DeviceNetworkType.
        /// </summary>
        /// <param name="multicastTimeToLive">The time to live (number of network hops) before a multicast packet is dropped. Can not be less than zero or greater than 255.</param>
        /// <param name="localPort">The local port to bind to. Specify zero to use an automatically assigned port.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="multicastTimeToLive"/> is less than zero or greater than 255.</exception>
        IUdpSocket CreateUdpMulticastSocket(int multicastTimeToLive, int localPort);

        /// <summary>
        /// Returns a new UDP socket for the address family provided by DeviceNetworkType.
        /// </summary>
        /// <param name="localPort">The local port to bind to. Specify zero to use an automatically assigned port.</param>
        /// <returns></returns>
        IUdpSocket CreateUdpSocket(int localPort);

        /// <summary>
        /// Gets the address family (IPv4 or IPv6) for sockets returned by this factory implementation.
        /// </summary>
        DeviceNetworkType DeviceNetworkType { get; }
    }
}
