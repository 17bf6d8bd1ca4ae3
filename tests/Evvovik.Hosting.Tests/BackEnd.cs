using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.AspNetCore.Hosting;
using Newtonsoft.Json.Linq;
using Evvovik.Hosting.Configuration;

namespace Evvovik.Hosting.Tests
{
    /// <summary>
    /// The back end started as the program starts it, from a hosting.json in a folder of its own,
    /// against the stand-in of the authentication server and the logging forwarder service.
    /// </summary>
    public sealed class BackEnd : IDisposable
    {
        public const string ApiKey = "test-api-key";
        private readonly StringBuilder _standInOutput = new StringBuilder();
        private readonly Process _standIn;
        private readonly IWebHost _host;

        public BackEnd()
        {
            // Folder's initializer has already run before this body, giving a new GUID-named path.
            Directory.CreateDirectory(Folder);
            var standInUrl = $"http://127.0.0.1:{FreePort()}/";
            _standIn = StartStandIn(standInUrl, _standInOutput);
            File.WriteAllText(Path.Combine(Folder, "discovery.json"), new JArray(
                new JObject { ["ServiceName"] = "AuthenticationService", ["Url"] = $"http://127.0.0.1:{FreePort()}/" },
                new JObject { ["ServiceName"] = "AuthenticationService", ["Url"] = standInUrl },
                new JObject { ["ServiceName"] = "LoggingForwarderService", ["Url"] = standInUrl },
                new JObject { ["ServiceName"] = "ConfigurationService", ["HardwareFingerprint"] = "fp-1", ["Url"] = "http://127.0.0.1:1/" }).ToString());
            // A further FreePort call gives the host's port; the overrides replace values of the
            // template only at these keys.
            WriteHostingJson(Folder, FreePort(), new JObject
            {
                ["logging"] = new JObject { ["apiKey"] = ApiKey, ["loggingForwarderServiceIp"] = "" },
                ["swagger"] = new JObject { ["tokenEndpoint"] = standInUrl + "connect/token" },
            });

            // The provider reads the hosting.json just written in Folder, and its Port builds
            // Client's address, so both use the same port.
            var configurationProvider = new DefaultConfigurationProvider(Folder);
            _host = Host.Program.BuildWebHost(configurationProvider);
            _host.Start();
            Client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{configurationProvider.Port}/") };
            StandIn = new HttpClient { BaseAddress = new Uri(standInUrl) };
        }

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "backend-" + Guid.NewGuid().ToString("N"));

        public HttpClient Client { get; }

        public HttpClient StandIn { get; }

        public string StandInOutput
        {
            get { lock (_standInOutput) return _standInOutput.ToString(); }
        }

        /// <summary>
        /// Gets a token of the stand-in for the user with the scopes.
        /// </summary>
        public string Token(string userName, string scope)
        {
            var form = new FormUrlEncodedContent(new[]
            {
                new System.Collections.Generic.KeyValuePair<string, string>("grant_type", "password"),
                new System.Collections.Generic.KeyValuePair<string, string>("username", userName),
                new System.Collections.Generic.KeyValuePair<string, string>("password", "secret"),
                new System.Collections.Generic.KeyValuePair<string, string>("scope", scope),
            });
            var answer = StandIn.PostAsync("connect/token", form).Result;
            return (string)JObject.Parse(answer.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result)["access_token"];
        }

        /// <summary>
        /// Writes a hosting.json with every key the code reads, paths in <paramref name="folder" />,
        /// overridden by <paramref name="overrides" />.
        /// </summary>
        public static void WriteHostingJson(string folder, int port, JObject overrides)
        {
            // The template must hold logging and Data.DefaultConnection, since the indexers below
            // fail when those are missing.
            var hosting = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "hosting.json")));
            hosting["port"] = port;
            hosting["logging"]["directory"] = Path.Combine(folder, "logs");
            hosting["Data"]["DefaultConnection"]["ConnectionString"] = "Data Source=" + Path.Combine(folder, "discovery.db");
            hosting["discoveryJsonFile"] = Path.Combine(folder, "discovery.json");
            // Merge combines nested objects, so an override of logging.apiKey keeps
            // logging.directory set above.
            hosting.Merge(overrides);
            File.WriteAllText(Path.Combine(folder, "hosting.json"), hosting.ToString());
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose; the listener stops before returning, so another
            // process may take the port before the caller binds it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Starts the stand-in program and waits until it answers.
        /// </summary>
        public static Process StartStandIn(string url, StringBuilder output, params string[] arguments)
        {
            var startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (var argument in new[] { Path.Combine(AppContext.BaseDirectory, "StandIn.dll"), "--urls", url, "--apiKey", ApiKey })
            {
                startInfo.ArgumentList.Add(argument);
            }
            foreach (var argument in arguments)
            {
                startInfo.ArgumentList.Add(argument);
            }

            var process = Process.Start(startInfo);
            process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();

            // Any server certificate is accepted, so the probe also works against an https url.
            using (var client = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (m, c, ch, e) => true }))
            {
                // Up to 100 probes 200 ms apart, about 20 seconds in all, before giving up.
                for (var attempt = 0; attempt < 100; attempt++)
                {
                    try
                    {
                        client.GetStringAsync(url + ".well-known/openid-configuration").Wait();
                        return process;
                    }
                    catch (AggregateException)
                    {
                        // Wait wraps a refused connection or an error status in an
                        // AggregateException; other exceptions end the loop.
                        Thread.Sleep(200);
                    }
                }
            }

            throw new InvalidOperationException("The stand-in did not start.");
        }

        public void Dispose()
        {
            _host.StopAsync().Wait();
            _host.Dispose();
            _standIn.Kill();
            _standIn.Dispose();
        }
    }
}
