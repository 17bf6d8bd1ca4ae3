using System.Collections.Generic;
using Evvovik.Discovery.DTO;

namespace Evvovik.Discovery.Configuration
{
    /// <summary>
    /// The services known to the discovery.
    /// </summary>
    public interface IDiscoveryConfiguration
    {
        /// <summary>
        /// Gets the registered services.
        /// </summary>
        IReadOnlyList<ServiceRegistrationInfo> Services { get; }
    }
}
