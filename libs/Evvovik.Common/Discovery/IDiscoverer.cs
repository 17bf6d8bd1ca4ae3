using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Evvovik.LoggingForwarderService;

namespace Evvovik.Discovery
{
    /// <summary>
    /// Finds where services answer.
    /// </summary>
    public interface IDiscoverer
    {
        /// <summary>
        /// Gets the configured address of the logging forwarder service, or null.
        /// </summary>
        ILoggingForwarderServiceDiscoveryConfiguration LoggingForwarderServiceConfiguration { get; }

        /// <summary>
        /// Gets the base URLs of the services registered under <paramref name="serviceName" />.
        /// </summary>
        Task<IEnumerable<Uri>> GetUrls(string serviceName, CancellationToken cancellationToken);
    }
}
