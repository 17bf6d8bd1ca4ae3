using System.Threading;
using System.Threading.Tasks;

namespace Evvovik.Net
{
    /// <summary>
    /// Information about the ports of this machine.
    /// </summary>
    public interface IPortInfo
    {
        /// <summary>
        /// Gets the first port from <paramref name="port" /> up that can be bound on this machine.
        /// </summary>
        Task<int> GetNextFreePort(int port, CancellationToken cancellationToken);
    }
}
