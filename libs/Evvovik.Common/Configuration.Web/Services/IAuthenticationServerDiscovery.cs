using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Evvovik.Configuration.Web.Services
{
    /// <summary>
    /// Finds the authentication servers.
    /// </summary>
    public interface IAuthenticationServerDiscovery
    {
        /// <summary>
        /// Gets the base URLs of the authentication servers.
        /// </summary>
        Task<IEnumerable<Uri>> GetUrls(CancellationToken cancellationToken);
    }
}
