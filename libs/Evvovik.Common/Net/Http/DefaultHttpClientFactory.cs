using System.Net.Http;

namespace Evvovik.Net.Http
{
    /// <summary>
    /// Creates plain HTTP clients.
    /// </summary>
    public class DefaultHttpClientFactory : IHttpClientFactory
    {
        /// <inheritdoc />
        public HttpClient CreateClient() => new HttpClient();
    }
}
