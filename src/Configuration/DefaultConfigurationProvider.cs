using Microsoft.Extensions.Configuration;
using Evvovik.LoggingForwarderService;
using Evvovik.Net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Evvovik.Hosting.Configuration
{
    /// <summary>
    /// This is the Evvovik "Server" configuration.
    /// </summary>
    public class DefaultConfigurationProvider
    {
        #region Private Properties

        /// <summary>
        /// The local file name for hosting settings.
        /// </summary>
        private const string _HOSTING_JSON_FILE = "hosting.json";

        #endregion Private Properties

        #region Public Properties

        /// <summary>
        /// Gets the scheme (e.g. "http" or "https"). Retrieved from config.
        /// </summary>
        public string Scheme { get; private set; }

        /// <summary>
        /// Gets the port.  Pulled from hosting.json file.
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// Filled in while configuration is read; other code reads it after construction.
        /// </summary>
        public LoggingForwarderServiceDiscoveryConfiguration LfsDiscoveryConfiguration { get; } =
            new LoggingForwarderServiceDiscoveryConfiguration();

        /// <summary>
        /// Gets the configuration built mostly from the hosting.json file.
        /// </summary>
        public IConfiguration Configuration { get; }

        #endregion Public Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultConfigurationProvider" /> class.
        /// </summary>
        public DefaultConfigurationProvider() : this(Path.GetFullPath("./"), CancellationToken.None)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultConfigurationProvider" /> class.
        /// </summary>
        /// <param name="basePath">The base path to location of hosting.json config.</param>
        /// <exception cref="FileNotFoundException">
        /// the config file is missing and if so an error will be
        /// thrown with a path hint.
        /// </exception>
        public DefaultConfigurationProvider(string basePath, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Starts as the bare file name so the error message still has a path if Combine itself
            // throws.
            var path = _HOSTING_JSON_FILE;
            try
            {
                path = Path.Combine(basePath, _HOSTING_JSON_FILE);

                // Gathers configuration from files and environment, so that anything can
                // vary between local and production.
                var builder = new ConfigurationBuilder()
                    .SetBasePath(basePath)
                    .AddJsonFile(path)
                    .AddEnvironmentVariables();

                // Sets some key values and then completes the build of this.
                InitializeBuilder(builder, cancellationToken).GetAwaiter().GetResult();

                // Build runs after InitializeBuilder so the in-memory server URLs added there are
                // part of the final configuration.
                Configuration = builder.Build();

                // Subclass hook that runs once the full configuration is available.
                Initialize(Configuration, cancellationToken).Wait();
            }
            catch (FileNotFoundException fx)
            {
                // Adds the resolved path to the message; the original exception stays as the inner
                // exception.
                throw new FileNotFoundException($"Config file not found: {path}", fx);
            }
        }

        #endregion Constructor

        /// <summary>
        /// Performs the second phase of the configuration. This phase is to allow subclasses to load more values.
        /// </summary>
        protected virtual async Task InitializeBuilder(IConfigurationBuilder builder, CancellationToken cancellationToken)
        {
            await SetServerConfiguration(builder, cancellationToken);
        }

        /// <summary>
        /// Default hook does nothing; subclasses override it to read more values.
        /// </summary>
        protected virtual Task Initialize(IConfiguration configuration, CancellationToken cancellationToken)
        {
            return Task.FromResult(0);
        }

        private async Task SetServerConfiguration(IConfigurationBuilder configurationBuilder, CancellationToken cancellationToken)
        {
            // An interim build lets values be read before the final configuration exists.
            var tempConfig = configurationBuilder.Build();

            Scheme = tempConfig.GetSection("scheme").Value;
            // Throws if "port" is missing or not an integer, which aborts construction.
            Port = Int32.Parse(tempConfig.GetSection("port").Value);
            // The configured port is a starting point; the port actually used is the next free one
            // from it, so Port can differ from hosting.json.
            Port = await new PortInfo(new SocketFactory()).GetNextFreePort(Port, cancellationToken);

            LfsDiscoveryConfiguration.ApiKey = tempConfig.GetSection("logging:apiKey").Value;
            // Defaults to "https" when no forwarder scheme is set.
            LfsDiscoveryConfiguration.Scheme = tempConfig.GetSection("logging:loggingForwarderServiceScheme")?.Value ?? "https";
            LfsDiscoveryConfiguration.Ip = tempConfig.GetSection("logging:loggingForwarderServiceIp")?.Value;

            var port = tempConfig.GetSection("logging:loggingForwarderServicePort")?.Value;

            // Port stays null when the setting is missing or blank; a non-numeric value throws.
            if (!string.IsNullOrWhiteSpace(port))
            {
                LfsDiscoveryConfiguration.Port = Int32.Parse(port);
            }

            configurationBuilder.AddInMemoryCollection(new[]
                                                       {
                                                           new KeyValuePair<string, string>("server.localhosturl", $"{Scheme}://localhost:{Port}"),
                                                           new KeyValuePair<string, string>("server.urls", $"{Scheme}://*:{Port}")
                                                       });
        }
    }
}
