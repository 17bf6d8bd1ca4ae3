/*
 * Turns each Serilog event into a small JSON document and posts it to "api/logs" under the
 * forwarder's base URL, with the api key in a header. Emit only serializes the event and starts
 * SendAsync without awaiting it, so logging never waits on the network. Every failure in the
 * lookup or the delivery ends up in SelfLog.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Serilog.Core;
using Serilog.Debugging;
using Serilog.Events;

namespace Evvovik.LoggingForwarderService.SeriLog
{
    /// <summary>
    /// Sends each log event as JSON to the logging forwarder service, in the background: a service
    /// that cannot be reached is reported to Serilog's SelfLog and never stops the program.
    /// </summary>
    public class LoggingForwarderSink : ILogEventSink
    {
        /// <summary>
        /// The header that carries the api key.
        /// </summary>
        public const string ApiKeyHeader = "ApiKey";

        /// <summary>
        /// A single client is shared by all sinks so that connections are reused, and the
        /// five-second timeout bounds each post.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        private readonly LoggingForwarderServiceDiscovery _discovery;
        /// <summary>
        /// Holds the first lookup of the forwarder's URL; every later event awaits that same task,
        /// whether it produced a URL, null or an exception.
        /// </summary>
        private Task<Uri> _url;

        public LoggingForwarderSink(LoggingForwarderServiceDiscovery discovery)
        {
            if (discovery == null)
            {
                throw new ArgumentNullException(nameof(discovery));
            }

            _discovery = discovery;
        }

        /// <inheritdoc />
        public void Emit(LogEvent logEvent)
        {
            var body = JsonConvert.SerializeObject(new
            {
                logEvent.Timestamp,
                Level = logEvent.Level.ToString(),
                Message = logEvent.RenderMessage(),
                Exception = logEvent.Exception?.ToString(),
                Properties = logEvent.Properties.ToDictionary(property => property.Key, property => property.Value.ToString()),
            });

            _ = SendAsync(body);
        }

        private async Task SendAsync(string body)
        {
            try
            {
                var url = await (_url ?? (_url = _discovery.GetUrl(CancellationToken.None)));
                // With no known forwarder, the event is dropped silently and nothing is written to
                // SelfLog.
                if (url == null)
                {
                    return;
                }

                using (var request = new HttpRequestMessage(HttpMethod.Post, new Uri(url, "api/logs")))
                {
                    request.Content = new StringContent(body, Encoding.UTF8, "application/json");
                    request.Headers.Add(ApiKeyHeader, _discovery.ApiKey);

                    using (var response = await _client.SendAsync(request))
                    {
                        // Turns a non-success status into an exception, so it reaches SelfLog the
                        // same way as a network failure or a timeout.
                        response.EnsureSuccessStatusCode();
                    }
                }
            }
            catch (Exception ex)
            {
                SelfLog.WriteLine("Forwarding a log event failed: {0}", ex.Message);
            }
        }
    }
}
