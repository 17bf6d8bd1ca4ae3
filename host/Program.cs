using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Evvovik.Hosting.Configuration;
using Evvovik.LoggingForwarderService;

namespace Evvovik.Hosting.Host
{
    /// <summary>
    /// Starts the back end from hosting.json.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Reads hosting.json from the working directory, else from the program's folder; relative
        /// paths in it are taken from the folder it is in.
        /// </summary>
        public static void Main(string[] args)
        {
            var basePath = File.Exists("hosting.json") ? Directory.GetCurrentDirectory() : AppContext.BaseDirectory;
            Directory.SetCurrentDirectory(basePath);

            BuildWebHost(new DefaultConfigurationProvider(basePath)).Run();
        }

        /// <summary>
        /// Builds the host on the scheme and port of the configuration, with the server
        /// certificate of server:certPath and server:certPassword when the scheme is https.
        /// </summary>
        public static IWebHost BuildWebHost(DefaultConfigurationProvider configurationProvider)
        {
            var configuration = configurationProvider.Configuration;

            return new WebHostBuilder()
                .UseConfiguration(configuration)
                .UseKestrel(options =>
                {
                    if (configurationProvider.Scheme == "https")
                    {
                        options.ConfigureHttpsDefaults(https => https.ServerCertificate = new X509Certificate2(configuration["server:certPath"], configuration["server:certPassword"]));
                    }
                })
                .UseUrls(configuration["server.urls"])
                .ConfigureServices(services => services
                    .AddSingleton(configurationProvider)
                    .AddSingleton<ILoggingForwarderServiceDiscoveryConfiguration>(configurationProvider.LfsDiscoveryConfiguration))
                .UseStartup<Startup>()
                .Build();
        }
    }
}
