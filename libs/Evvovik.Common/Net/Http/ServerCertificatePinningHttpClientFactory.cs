using System;
using System.Net.Http;

namespace Evvovik.Net.Http
{
    /// <summary>
    /// Creates HTTP clients that accept only a server whose certificate has the pinned public key,
    /// whatever its certificate chain says.
    /// </summary>
    public class ServerCertificatePinningHttpClientFactory : IHttpClientFactory
    {
        private readonly string _base64PublicKey;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerCertificatePinningHttpClientFactory" /> class.
        /// </summary>
        /// <param name="base64PublicKey">The pinned public key, base64 encoded.</param>
        public ServerCertificatePinningHttpClientFactory(string base64PublicKey)
        {
            if (String.IsNullOrWhiteSpace(base64PublicKey))
            {
                throw new ArgumentNullException(nameof(base64PublicKey));
            }

            _base64PublicKey = base64PublicKey;
        }

        /// <inheritdoc />
        public HttpClient CreateClient() => new HttpClient(new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) =>
                certificate != null && Convert.ToBase64String(certificate.GetPublicKey()) == _base64PublicKey
        });
    }
}
