using System;
using System.Linq;
using System.Threading.Tasks;

namespace Rssdp.Infrastructure
{
    /// <summary>
    /// Defines methods and properties required to act as an abstraction over a UDP socket.
    /// </summary>
    public interface IUdpSocket : IDisposable
    {
        /// <summary>
        /// Called by RSSDP to receive data from the socket.
        /// </summary>
        /// <exception cref="ObjectDisposedException">The socket has been disposed.</exception>
        /// <returns></returns>
        Task<ReceivedUdpData> ReceiveAsync();

        /// <summary>
        /// Called by RSSDP to send data from the UDP socket.
        /// </summary>
        /// <param name="messageData"></param>
        /// <param name="endPoint"></param>
        /// <exception cref="ObjectDisposedException">The socket has been disposed.</exception>
        void SendTo(byte[] messageData, UdpEndPoint endPoint);
    }
}
