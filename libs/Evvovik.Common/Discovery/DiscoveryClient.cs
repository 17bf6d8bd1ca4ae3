using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evvovik.Discovery.Configuration;
using Evvovik.LoggingForwarderService;

namespace Evvovik.Discovery
{
    /// <summary>
    /// Finds services in the discovery configuration.
    /// </summary>
    public class DiscoveryClient : IDiscoveryClient, IDiscoverer
    {
        private readonly IDiscoveryConfiguration _configuration;

        public DiscoveryClient(IDiscoveryConfiguration configuration, ILoggingForwarderServiceDiscoveryConfiguration loggingForwarderServiceConfiguration = null)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            _configuration = configuration;
            // May be null; LoggingForwarderServiceDiscovery then looks up the forwarder through
            // GetUrls instead.
            LoggingForwarderServiceConfiguration = loggingForwarderServiceConfiguration;
        }

        /// <inheritdoc />
        public ILoggingForwarderServiceDiscoveryConfiguration LoggingForwarderServiceConfiguration { get; }

        /// <inheritdoc />
        public Task<IEnumerable<Uri>> GetUrls(string serviceName, CancellationToken cancellationToken) =>
            Task.FromResult<IEnumerable<Uri>>(_configuration.Services
                .Where(service => service.ServiceName == serviceName && !String.IsNullOrWhiteSpace(service.Url))
                .Select(service => new Uri(service.Url.EndsWith("/") ? service.Url : service.Url + "/"))
                .ToList());
    }
}
