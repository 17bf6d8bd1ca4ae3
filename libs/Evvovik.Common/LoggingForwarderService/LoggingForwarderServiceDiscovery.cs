using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evvovik.Discovery;

namespace Evvovik.LoggingForwarderService
{
    /// <summary>
    /// Finds the logging forwarder service: at its configured address when an IP is set, else
    /// through the discovery.
    /// </summary>
    public class LoggingForwarderServiceDiscovery
    {
        /// <summary>
        /// The name under which the logging forwarder service is registered.
        /// </summary>
        public const string ServiceName = "LoggingForwarderService";

        private readonly IDiscoverer _discoverer;

        public LoggingForwarderServiceDiscovery(IDiscoverer discoverer)
        {
            if (discoverer == null)
            {
                throw new ArgumentNullException(nameof(discoverer));
            }

            _discoverer = discoverer;
        }

        /// <summary>
        /// Gets the api key of the logging forwarder service.
        /// </summary>
        public string ApiKey => _discoverer.LoggingForwarderServiceConfiguration?.ApiKey;

        /// <summary>
        /// Gets the base URL of the logging forwarder service, or null when none is known.
        /// </summary>
        public async Task<Uri> GetUrl(CancellationToken cancellationToken)
        {
            var configuration = _discoverer.LoggingForwarderServiceConfiguration;

            if (!String.IsNullOrWhiteSpace(configuration?.Ip))
            {
                return new UriBuilder(configuration.Scheme, configuration.Ip, configuration.Port ?? -1).Uri;
            }

            return (await _discoverer.GetUrls(ServiceName, cancellationToken)).FirstOrDefault();
        }
    }
}
