using System.Net.Sockets;

namespace Evvovik.Net
{
    /// <summary>
    /// Creates plain sockets.
    /// </summary>
    public class SocketFactory : ISocketFactory
    {
        /// <inheritdoc />
        public Socket CreateTcpSocket(AddressFamily addressFamily) => new Socket(addressFamily, SocketType.Stream, ProtocolType.Tcp);
    }
}
