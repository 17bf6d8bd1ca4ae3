/*
 * Checks that DefaultConfigurationProvider builds its settings from a hosting.json in a given
 * folder. The first test writes the file with BackEnd.WriteHostingJson while a port is held open,
 * and expects the provider to pick a higher one. The second test expects errors for a missing file
 * and for a port that is not a number.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Evvovik.Hosting.Configuration;
using Xunit;

namespace Evvovik.Hosting.Tests
{
    /// <summary>
    /// Reading hosting.json.
    /// </summary>
    public class ConfigurationTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own new, empty temp
        /// folder; MissingFileAndBadPortThrow depends on hosting.json not being there yet.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "backend-" + Guid.NewGuid().ToString("N"))).FullName;

        [Fact]
        public void ReadsHostingJsonAndTakesTheNextFreePort()
        {
            // Binds a listener and reads back its actual port, so that port is taken while the
            // provider is built.
            var busy = new TcpListener(IPAddress.Any, BackEnd.FreePort());
            busy.Start();
            var port = ((IPEndPoint)busy.LocalEndpoint).Port;
            BackEnd.WriteHostingJson(_folder, port, JObject.Parse("{ 'logging': { 'apiKey': 'key', 'loggingForwarderServiceIp': '127.0.0.2', 'loggingForwarderServicePort': '7000' } }"));

            var provider = new DefaultConfigurationProvider(_folder);
            // The listener is stopped only after construction, because the port is chosen inside
            // the constructor.
            busy.Stop();

            Assert.True(provider.Port > port);
            Assert.Equal("http", provider.Scheme);
            Assert.Equal($"http://*:{provider.Port}", provider.Configuration["server.urls"]);
            Assert.Equal($"http://localhost:{provider.Port}", provider.Configuration["server.localhosturl"]);
            Assert.Equal("key", provider.LfsDiscoveryConfiguration.ApiKey);
            Assert.Equal("127.0.0.2", provider.LfsDiscoveryConfiguration.Ip);
            Assert.Equal(7000, provider.LfsDiscoveryConfiguration.Port);
        }

        [Fact]
        public void MissingFileAndBadPortThrow()
        {
            var missing = Assert.Throws<FileNotFoundException>(() => new DefaultConfigurationProvider(_folder));
            // The message must name the full path of the missing hosting.json.
            Assert.Contains(Path.Combine(_folder, "hosting.json"), missing.Message);

            // The 'port' override of 'eighty' is expected to surface as a FormatException from the
            // constructor.
            BackEnd.WriteHostingJson(_folder, 0, JObject.Parse("{ 'port': 'eighty' }"));
            Assert.Throws<FormatException>(() => new DefaultConfigurationProvider(_folder));
        }
    }
}
