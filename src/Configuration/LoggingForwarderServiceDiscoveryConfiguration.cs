/*
 * Holds the logging forwarder discovery settings, which DefaultConfigurationProvider fills from
 * the hosting configuration at startup.
 */
using Evvovik.LoggingForwarderService;

namespace Evvovik.Hosting.Configuration
{
    public class LoggingForwarderServiceDiscoveryConfiguration : ILoggingForwarderServiceDiscoveryConfiguration
    {
        public string ApiKey { get; set; }

        public string Scheme { get; set; }

        public string Ip { get; set; }

        public int? Port { get; set; }
    }
}
