using System;
using System.Linq;

namespace Rssdp.Infrastructure
{
    /// <summary>
    /// Interface for <see cref="SsdpCommunicationsServer"/>.
    /// </summary>
    public interface ISsdpCommunicationsServer : IDisposable
    {
        /// <summary>
        /// Raised when a request message is received from the network.
        /// </summary>
        event EventHandler<RequestReceivedEventArgs> RequestReceived;

        /// <summary>
        /// Raised when a response message is received from the network.
        /// </summary>
        event EventHandler<ResponseReceivedEventArgs> ResponseReceived;

        /// <summary>
        /// Starts listening for incoming broadcast requests on the UDP multicast address (239.255.255.250 for IPv4, or the IPv6 UDP on link multicast address).
        /// </summary>
        void BeginListeningForBroadcasts();

        /// <summary>
        /// Stops listing for broadcasts. Any calls to <see cref="BeginListeningForBroadcasts"/> must be matched by a call to this method before disposing the instance.
        /// </summary>
        void StopListeningForBroadcasts();

        /// <summary>
        /// Stops listening for search responses from devices.
        /// </summary>
        void StopListeningForResponses();

        /// <summary>
        /// Private helper method to send a message via a specific local end point. This is used for responses need to come from the same address they were sent to.
        /// </summary>
        /// <param name="messageData"></param>
        /// <param name="destination"></param>
        void SendMessage(byte[] messageData, UdpEndPoint destination);

        /// <summary>
        /// Gets or sets whether multicast address memberships should be "re-negotiated" periodically.
        /// </summary>
        /// <value>Defaults to false. Must be set before calling <see cref="BeginListeningForBroadcasts"/> to have any affect.</value>
        bool IsShared { get; set; }

        /// <summary>
        /// Gets or sets the number of times UDP datagrams are sent for each search or advertisement message, to account for cases where datagram arrives corrupt.
        /// </summary>
        int UdpSendCount { get; set; }

        /// <summary>
        /// Gets or sets the length to wait between sending UDP datagrams to account for cases where datagram arrives corrupt.
        /// </summary>
        TimeSpan UdpSendDelay { get; set; }

        /// <summary>
        /// Gets the device network type the communications server is operating with, as provided by the <see cref="ISocketFactory.DeviceNetworkType"/>.
        /// </summary>
        DeviceNetworkType DeviceNetworkType { get; }
    }
}
