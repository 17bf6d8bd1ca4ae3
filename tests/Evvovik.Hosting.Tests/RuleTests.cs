/*
 * Tests the pieces beneath the endpoints one at a time, with no shared host. MigrationLock,
 * DiscoveryDatabaseContext with DatabaseDiscoveryConfiguration, LoggerFactoryProxy, the IP JSON
 * converters and ServerCertificatePinningHttpClientFactory are built directly. The
 * service-registration and configuration-helper tests go through TestStartup, which exposes
 * StartupBase's protected helpers. Each instance gets its own temp folder for its files.
 * CreateCertificate supplies new self-signed certificates for HTTPS and pinning.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using Evvovik.Configuration.Web;
using Evvovik.Configuration.Web.Controllers;
using Evvovik.Discovery.Configuration;
using Evvovik.Discovery.Sql;
using Evvovik.Hosting.Controllers;
using Evvovik.Json;
using Evvovik.Logging;
using Evvovik.Net.Http;
using Xunit;

namespace Evvovik.Hosting.Tests
{
    /// <summary>
    /// The rules beneath the endpoints: the lock, discovery seeding, logging, JSON, pinning and configuration.
    /// </summary>
    [Collection("program")]
    public class RuleTests
    {
        /// <summary>
        /// New for each test, because xUnit creates one class instance per test.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "backend-" + Guid.NewGuid().ToString("N"))).FullName;

        [Fact]
        public void MigrationLockForcedTakeVoidsTheOldId()
        {
            var migrationLock = new MigrationLock(NullLogger.Instance);

            // Trace: "a" takes the free lock. "b" without force is refused and gets Guid.Empty.
            // "b" with force takes the lock. The first id no longer releases, the second releases
            // once, and a repeat release returns false.
            Assert.True(migrationLock.TryAcquire(false, Guid.NewGuid(), "a", out var first));
            Assert.False(migrationLock.TryAcquire(false, Guid.NewGuid(), "b", out var refused));
            Assert.Equal(Guid.Empty, refused);
            Assert.True(migrationLock.TryAcquire(true, Guid.NewGuid(), "b", out var second));
            Assert.False(migrationLock.Release(first));
            Assert.True(migrationLock.Release(second));
            Assert.False(migrationLock.Release(second));
            Assert.False(migrationLock.IsLocked());
        }

        [Fact]
        public void DiscoveryDatabaseIsSeededOnlyWhenEmpty()
        {
            var file = Path.Combine(_folder, "discovery.json");
            // Both contexts below share these options, so they open the same SQLite file.
            var options = new DbContextOptionsBuilder<DiscoveryDatabaseContext>().UseSqlite("Data Source=" + Path.Combine(_folder, "discovery.db")).Options;

            using (var context = new DiscoveryDatabaseContext(options))
            {
                // The schema must exist before Create reads or seeds the tables.
                context.ApplyMigrations();
                // On an empty database Create needs discovery.json; its absence gives a
                // FileNotFoundException naming the path.
                Assert.Contains(Path.Combine(_folder, "discovery.json"), Assert.Throws<FileNotFoundException>(() => DatabaseDiscoveryConfiguration.Create(context, file)).Message);

                // One entry is written, so the seeded database holds exactly one service, with
                // fingerprint "fp".
                File.WriteAllText(file, "[{ 'ServiceName': 'A', 'HardwareFingerprint': 'fp', 'Url': 'http://127.0.0.1:1/' }]");
                Assert.Equal("fp", DatabaseDiscoveryConfiguration.Create(context, file).Services.Single().HardwareFingerprint);
            }

            // The file is rewritten with B and C. Because the database already holds A, a new
            // context still sees only A, so the file is read only while the database is empty.
            File.WriteAllText(file, "[{ 'ServiceName': 'B' }, { 'ServiceName': 'C' }]");
            using (var context = new DiscoveryDatabaseContext(options))
            {
                context.ApplyMigrations();
                Assert.Equal("A", DatabaseDiscoveryConfiguration.Create(context, file).Services.Single().ServiceName);
            }
        }

        [Fact]
        public void LoggerFactoryProxyCapsOnlyCategoriesOutsideEvvovik()
        {
            // Categories outside Evvovik are capped at Warning.
            var proxy = new LoggerFactoryProxy(new LoggerFactory(), new LoggerFactoryProxyOptions { NonEvvovikMaxLogLevel = Microsoft.Extensions.Logging.LogLevel.Warning });
            // Serilog is opened to Verbose, so any refusal below comes from the proxy's cap and
            // not from the sink.
            proxy.AddSerilog(new LoggerConfiguration().MinimumLevel.Verbose().CreateLogger());

            // A Microsoft category loses Information but keeps Warning, while an Evvovik category
            // still allows Debug.
            Assert.False(proxy.CreateLogger("Microsoft.AspNetCore.Hosting").IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information));
            Assert.True(proxy.CreateLogger("Microsoft.AspNetCore.Hosting").IsEnabled(Microsoft.Extensions.Logging.LogLevel.Warning));
            Assert.True(proxy.CreateLogger("Evvovik.Hosting").IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug));
        }

        [Fact]
        public void AddressesAreWrittenAndReadAsStrings()
        {
            var settings = new JsonSerializerSettings { Converters = { new IpAddressConverter(), new IpEndpointConverter() } };
            // The anonymous type also serves as the template for reading back. It has a null
            // address to check that null stays a JSON null.
            var value = new { Address = IPAddress.Parse("::1"), EndPoint = IPEndPoint.Parse("127.0.0.1:80"), Nothing = (IPAddress)null };

            var json = JsonConvert.SerializeObject(value, settings);
            // Addresses and endpoints are written as plain JSON strings, and a null stays null.
            Assert.Equal("{\"Address\":\"::1\",\"EndPoint\":\"127.0.0.1:80\",\"Nothing\":null}", json);

            var read = JsonConvert.DeserializeAnonymousType(json, value, settings);
            Assert.Equal(value.Address, read.Address);
            Assert.Equal(value.EndPoint, read.EndPoint);
            // An IPv6 endpoint in bracket form with a port is read back as well.
            Assert.Equal(IPEndPoint.Parse("[::1]:443"), JsonConvert.DeserializeObject<IPEndPoint>("\"[::1]:443\"", settings));
        }

        [Fact]
        public void PinnedClientsAcceptOnlyThePinnedKey()
        {
            var certificate = CreateCertificate();
            var server = new WebHostBuilder()
                .UseKestrel(options => options.Listen(IPAddress.Loopback, 0, listen => listen.UseHttps(certificate)))
                .Configure(app => app.Run(context => context.Response.WriteAsync("pinned")))
                .Build();
            server.Start();

            try
            {
                var url = server.ServerFeatures.Get<IServerAddressesFeature>().Addresses.Single();
                // Each factory pins the Base64 form of a certificate's public key. "other" pins a
                // key from a different new certificate.
                var pinned = new ServerCertificatePinningHttpClientFactory(Convert.ToBase64String(certificate.GetPublicKey()));
                var other = new ServerCertificatePinningHttpClientFactory(Convert.ToBase64String(CreateCertificate().GetPublicKey()));

                Assert.Equal("pinned", pinned.CreateClient().GetStringAsync(url).Result);
                // A mismatched key fails the request. .Result wraps the HttpRequestException in an
                // AggregateException.
                Assert.IsType<HttpRequestException>(Assert.Throws<AggregateException>(() => other.CreateClient().GetStringAsync(url).Result).InnerException);
            }
            finally
            {
                // The server is disposed in finally, so it stops even when an assertion fails.
                server.Dispose();
            }
        }

        [Fact]
        public void ClientFactoryNeedsBothCertificateSettings()
        {
            var certificateFile = Path.Combine(_folder, "server.pfx");
            // A PFX file protected with "pw", used as the server certificate.
            File.WriteAllBytes(certificateFile, CreateCertificate().Export(X509ContentType.Pfx, "pw"));

            var both = TestStartup.FromHostingJson("Production", JObject.FromObject(new { server = new { certPath = certificateFile, certPassword = "pw" } }));
            both.AddServices(false);
            // With both certPath and certPassword set, the registered client factory is the
            // pinning one.
            Assert.IsType<ServerCertificatePinningHttpClientFactory>(both.Services.BuildServiceProvider().GetRequiredService<Evvovik.Net.Http.IHttpClientFactory>());

            var pathOnly = TestStartup.FromHostingJson("Production", JObject.FromObject(new { server = new { certPath = certificateFile } }));
            pathOnly.AddServices(false);
            // With only the path, the failure comes when the factory is resolved, not in
            // AddServices, and its message mentions "certificate".
            Assert.Contains("certificate", Assert.ThrowsAny<Exception>(() => pathOnly.Services.BuildServiceProvider().GetRequiredService<Evvovik.Net.Http.IHttpClientFactory>()).Message);
        }

        [Fact]
        public void ConfigurationWebProviderFollowsTheEnvironmentInEitherOrder()
        {
            // Each case runs the configuration web registration either before or after the default
            // services. Development gets the development resource provider and Production gets the
            // other one.
            foreach (var (environment, webFirst, expected) in new[]
            {
                ("Development", true, typeof(ConfigurationWebDevelopmentResourceFileProvider)),
                ("Production", false, typeof(ConfigurationWebResourceFileProvider)),
            })
            {
                var startup = TestStartup.FromHostingJson(environment, new JObject());
                startup.AddServices(webFirst);

                var provider = startup.Services.BuildServiceProvider();
                Assert.IsType(expected, provider.GetRequiredService<IConfigurationWebResourceFileProvider>());
                // In either order, the assembly of SystemController must be registered as an
                // application part.
                Assert.Contains(provider.GetRequiredService<ApplicationPartManager>().ApplicationParts,
                                part => part is AssemblyPart assemblyPart && assemblyPart.Assembly == typeof(SystemController).Assembly);
            }
        }

        [Fact]
        public void ConfigHelpersRefuseEmptyAndUnparsableValues()
        {
            // An in-memory configuration holding one text value and one number.
            var startup = new TestStartup("Production", new ConfigurationBuilder().AddInMemoryCollection(new[]
            {
                new System.Collections.Generic.KeyValuePair<string, string>("text", "abc"),
                new System.Collections.Generic.KeyValuePair<string, string>("number", "42"),
            }).Build());

            // A missing required key throws with the key named in quotes. With the optional flag
            // set it yields null.
            Assert.Contains("\"missing\" must not be empty", Assert.Throws<Exception>(() => startup.Value("missing", false)).Message);
            Assert.Null(startup.Value("missing", true));
            Assert.Null(startup.Int("missing", true));
            Assert.Equal(42, startup.Int("number", false));
            // The text "abc" is refused as an int, a timespan and a boolean alike with a
            // FormatException.
            Assert.Throws<FormatException>(() => startup.Int("text", false));
            Assert.Throws<FormatException>(() => startup.Timespan("text", false));
            Assert.Throws<FormatException>(() => startup.Boolean("text", false));
            // A missing connection string key throws with the key named in the message.
            Assert.Contains("\"Data:Missing\"", Assert.Throws<Exception>(() => startup.AddDatabase("Data:Missing")).Message);
        }

        private static X509Certificate2 CreateCertificate()
        {
            // The certificate is valid from one day ago to one day ahead.
            var request = new CertificateRequest("CN=127.0.0.1", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            // Returns a certificate loaded from its PFX export, with the private key that the
            // HTTPS listener needs.
            return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
        }
    }
}
