/*
 * Exposes the services of the discovery configuration, read through on each access of Services
 * rather than copied at construction, so later changes in the configuration show.
 */
using System;
using System.Collections.Generic;
using Evvovik.Discovery.Configuration;
using Evvovik.Discovery.DTO;

namespace Evvovik.Registration
{
    /// <summary>
    /// Gives the services registered in the discovery configuration.
    /// </summary>
    public class ServiceRegistrationClientMediator
    {
        private readonly IDiscoveryConfiguration _discoveryConfiguration;

        public ServiceRegistrationClientMediator(IDiscoveryConfiguration discoveryConfiguration)
        {
            // A null configuration fails here rather than at the first read of Services.
            if (discoveryConfiguration == null)
            {
                throw new ArgumentNullException(nameof(discoveryConfiguration));
            }

            _discoveryConfiguration = discoveryConfiguration;
        }

        /// <summary>
        /// Gets the registered services.
        /// </summary>
        public IEnumerable<ServiceRegistrationInfo> Services => _discoveryConfiguration.Services;
    }
}
