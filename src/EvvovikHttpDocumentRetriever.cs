/*
 * Fetches documents over HTTP for the identity-model configuration loader. An address equal to "/"
 * triggers server discovery: every discovered URL is asked for its well-known OpenID configuration
 * at once, and the first successful body is returned. Any other address is fetched directly.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Protocols;
using Evvovik.Configuration.Web.Services;
using Evvovik.Net.Http;

namespace Evvovik.Hosting
{
    public class EvvovikHttpDocumentRetriever : IDocumentRetriever
    {
        private readonly ILogger _logger;
        private readonly IAuthenticationServerDiscovery _serverDiscovery;
        private readonly IHttpClientFactory _clientFactory;

        public EvvovikHttpDocumentRetriever(ILogger logger, IAuthenticationServerDiscovery serverDiscovery, IHttpClientFactory clientFactory)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }
            if (serverDiscovery == null)
            {
                throw new ArgumentNullException(nameof(serverDiscovery));
            }
            if (clientFactory == null)
            {
                throw new ArgumentNullException(nameof(clientFactory));
            }

            _logger = logger;
            _serverDiscovery = serverDiscovery;
            _clientFactory = clientFactory;
        }

        /// <summary>
        /// An address equal to this value makes GetDocumentAsync run discovery instead of fetching
        /// the address itself.
        /// </summary>
        public static readonly string MetadataUriPlaceholder = "/";

        public async Task<string> GetDocumentAsync(string address, CancellationToken cancellationToken)
        {
            if (StringComparer.OrdinalIgnoreCase.Equals(MetadataUriPlaceholder, address))
            {
                return await FindOpenIdConfiguration(cancellationToken);
            }
            using (var httpClient = _clientFactory.CreateClient())
            using (var response = await httpClient.GetAsync(new Uri(address), cancellationToken))
            {
                // A non-success status throws to the caller here; only the discovery path catches
                // failures.
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }

        private async Task<string> FindOpenIdConfiguration(CancellationToken cancellationToken)
        {
            string openIdConfig = null;
            try
            {
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    var urls = await _serverDiscovery.GetUrls(cancellationToken);
                    // Each URL becomes a deferred request. Merge runs them all at once, and
                    // FirstOrDefaultAsync keeps the first non-null body. For example, if one
                    // server is unreachable and another answers, the answer is kept.
                    urls
                        .Select(url => Observable.FromAsync(async token =>
                        {
                            try
                            {
                                using (var httpClient = _clientFactory.CreateClient())
                                using (var response = await httpClient.GetAsync(new Uri(url, ".well-known/openid-configuration"), token))
                                {
                                    response.EnsureSuccessStatusCode();
                                    return await response.Content.ReadAsStringAsync();
                                }
                            }
                            catch (Exception)
                            {
                                // Returning null instead of throwing stops one failing server from
                                // ending the merged sequence with an error. The null filter then
                                // skips it.
                                return null;
                            }
                        }))
                        .Merge()
                        .FirstOrDefaultAsync(config => config != null)
                        .Finally(() => cts.Cancel())
                        .Subscribe(
                            config => { openIdConfig = config; },
                            cts.Token
                        );

                    // Blocks the thread until Finally cancels cts. That happens after a match,
                    // after every request ends with no match, or when the caller's linked token is
                    // cancelled.
                    cts.Token.WaitHandle.WaitOne();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(default(EventId), ex, "Error during fetching open id config.");
            }

            // "{}" is the result when no server returned a configuration or discovery itself
            // threw.
            return openIdConfig ?? "{}";
        }
    }
}
