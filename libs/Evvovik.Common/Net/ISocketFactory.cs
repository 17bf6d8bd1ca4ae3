using System.Net.Sockets;

namespace Evvovik.Net
{
    /// <summary>
    /// Creates sockets.
    /// </summary>
    public interface ISocketFactory
    {
        /// <summary>
        /// Creates a TCP socket of the given address family.
        /// </summary>
        Socket CreateTcpSocket(AddressFamily addressFamily);
    }
}
