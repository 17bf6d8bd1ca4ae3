namespace Evvovik.LoggingForwarderService
{
    /// <summary>
    /// The configured address and api key of the logging forwarder service.
    /// </summary>
    public interface ILoggingForwarderServiceDiscoveryConfiguration
    {
        /// <summary>
        /// Gets the api key sent with the log events.
        /// </summary>
        string ApiKey { get; }

        /// <summary>
        /// Gets the scheme of the service.
        /// </summary>
        string Scheme { get; }

        /// <summary>
        /// Gets the IP address of the service; when empty, the service is found through the discovery.
        /// </summary>
        string Ip { get; }

        /// <summary>
        /// Gets the port of the service, or null for the default port of the scheme.
        /// </summary>
        int? Port { get; }
    }
}
