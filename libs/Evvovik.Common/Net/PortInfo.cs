/*
 * Finds the first free TCP port from a given start by binding an IPv4 socket from the injected
 * factory to each port in turn, on all local addresses. The first bind that succeeds gives the
 * result, and that socket is disposed before returning, so the port is free only at that moment.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Evvovik.Net
{
    /// <summary>
    /// Finds free ports by binding a socket to them.
    /// </summary>
    public class PortInfo : IPortInfo
    {
        private readonly ISocketFactory _socketFactory;

        public PortInfo(ISocketFactory socketFactory)
        {
            if (socketFactory == null)
            {
                throw new ArgumentNullException(nameof(socketFactory));
            }

            _socketFactory = socketFactory;
        }

        /// <inheritdoc />
        public Task<int> GetNextFreePort(int port, CancellationToken cancellationToken)
        {
            // The loop stops after IPEndPoint.MaxPort (65535), so a start above that throws at
            // once; with 8080 and 8081 taken, a start of 8080 returns 8082.
            for (; port <= IPEndPoint.MaxPort; port++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                using (var socket = _socketFactory.CreateTcpSocket(AddressFamily.InterNetwork))
                {
                    try
                    {
                        // Only a SocketException moves on; a negative port makes IPEndPoint throw,
                        // and that escapes.
                        socket.Bind(new IPEndPoint(IPAddress.Any, port));
                        return Task.FromResult(port);
                    }
                    catch (SocketException)
                    {
                        // In use: try the next one.
                    }
                }
            }

            throw new InvalidOperationException("No free port found.");
        }
    }
}
