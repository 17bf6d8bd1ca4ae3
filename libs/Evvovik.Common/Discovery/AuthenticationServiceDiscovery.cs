using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Evvovik.Configuration.Web.Services;

namespace Evvovik.Discovery
{
    /// <summary>
    /// Finds the authentication servers registered in the discovery.
    /// </summary>
    public class AuthenticationServiceDiscovery : IAuthenticationServerDiscovery
    {
        /// <summary>
        /// The name under which the authentication servers are registered.
        /// </summary>
        public const string ServiceName = "AuthenticationService";

        private readonly IDiscoverer _discoverer;

        public AuthenticationServiceDiscovery(IDiscoverer discoverer)
        {
            if (discoverer == null)
            {
                throw new ArgumentNullException(nameof(discoverer));
            }

            _discoverer = discoverer;
        }

        /// <inheritdoc />
        public Task<IEnumerable<Uri>> GetUrls(CancellationToken cancellationToken) => _discoverer.GetUrls(ServiceName, cancellationToken);
    }
}
