using System.Net.Http;

namespace Evvovik.Net.Http
{
    /// <summary>
    /// Creates the HTTP clients for outgoing requests.
    /// </summary>
    public interface IHttpClientFactory
    {
        /// <summary>
        /// Creates a new HTTP client; the caller disposes it.
        /// </summary>
        HttpClient CreateClient();
    }
}
