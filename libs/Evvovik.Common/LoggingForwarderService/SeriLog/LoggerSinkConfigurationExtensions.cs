using Serilog;
using Serilog.Configuration;
using Evvovik.Discovery;

namespace Evvovik.LoggingForwarderService.SeriLog
{
    /// <summary>
    /// Adds the logging forwarder sink to a Serilog configuration.
    /// </summary>
    public static class LoggerSinkConfigurationExtensions
    {
        /// <summary>
        /// Writes the log events to the logging forwarder service that <paramref name="discoverer" /> finds.
        /// </summary>
        public static LoggerConfiguration LoggingForwarder(this LoggerSinkConfiguration sinkConfiguration, IDiscoverer discoverer) =>
            sinkConfiguration.Sink(new LoggingForwarderSink(new LoggingForwarderServiceDiscovery(discoverer)));
    }
}
