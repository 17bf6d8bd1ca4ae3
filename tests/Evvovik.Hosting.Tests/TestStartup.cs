/*
 * Subclasses StartupBase so the tests can call its protected registration and configuration
 * helpers against a plain ServiceCollection. FromHostingJson builds one from a hosting.json
 * written to a new temp folder with log forwarding turned off. AddServices registers the
 * configuration web services before or after the default services. The one-line wrappers pass
 * straight through to the config-reading helpers.
 */
using System;
using System.IO;
using Autofac;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Newtonsoft.Json.Linq;
using Evvovik.Hosting.Configuration;

namespace Evvovik.Hosting.Tests
{
    /// <summary>
    /// A Startup of a derived service, opening the helpers of <see cref="StartupBase" /> to the tests.
    /// </summary>
    public class TestStartup : StartupBase
    {
        /// <summary>
        /// Passes a minimal environment that carries only its name, together with the fixed
        /// arguments "http" and 80.
        /// </summary>
        public TestStartup(string environmentName, IConfiguration configuration)
            : base(new Environment { EnvironmentName = environmentName }, configuration, "http", 80)
        {
        }

        /// <summary>
        /// A Startup over a hosting.json of its own folder, with a discovery file and no forwarding.
        /// </summary>
        public static TestStartup FromHostingJson(string environmentName, JObject overrides)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "backend-" + Guid.NewGuid().ToString("N"))).FullName;
            // An empty discovery list, so the file exists with no services in it.
            File.WriteAllText(Path.Combine(folder, "discovery.json"), "[]");
            // Merge changes the caller's JObject in place. It adds disableLFS so no forwarder
            // settings are needed.
            overrides.Merge(JObject.Parse("{ 'logging': { 'disableLFS': 'true' } }"));
            BackEnd.WriteHostingJson(folder, 0, overrides);
            // Reads the written hosting.json back through the same provider the program uses, so
            // the helpers see the merged values.
            return new TestStartup(environmentName, new DefaultConfigurationProvider(folder).Configuration);
        }

        /// <summary>
        /// The collection that registrations go into and that the tests build service providers
        /// from.
        /// </summary>
        public IServiceCollection Services { get; } = new ServiceCollection();

        public void AddServices(bool configurationWebFirst)
        {
            if (configurationWebFirst)
            {
                AddConfigurationWebServices(null, Services);
            }
            // A new ContainerBuilder is passed in and never built; only Services is inspected.
            AddDefaultServices<TestStartup>(new ContainerBuilder(), Services, "test");
            if (!configurationWebFirst)
            {
                AddConfigurationWebServices(null, Services);
            }
        }

        public string Value(string key, bool canBeNullOrEmpty) => GetConfigValue(key, canBeNullOrEmpty);

        public int? Int(string key, bool isOptional) => GetConfigValueAsInt(key, isOptional);

        public TimeSpan? Timespan(string key, bool isOptional) => GetConfigValueAsTimespan(key, isOptional);

        public bool? Boolean(string key, bool isOptional) => GetConfigValueAsBoolean(key, isOptional);

        /// <summary>
        /// Registers a scoped DiscoveryDatabaseContext whose connection string is read from the
        /// given configuration key.
        /// </summary>
        public void AddDatabase(string key) => AddScopedDatabaseContext<Discovery.Sql.DiscoveryDatabaseContext>(null, Services, key);

        /// <summary>
        /// Only EnvironmentName is set; every other property stays null.
        /// </summary>
        private class Environment : IHostingEnvironment
        {
            public string EnvironmentName { get; set; }
            public string ApplicationName { get; set; }
            public string WebRootPath { get; set; }
            public IFileProvider WebRootFileProvider { get; set; }
            public string ContentRootPath { get; set; }
            public IFileProvider ContentRootFileProvider { get; set; }
        }
    }
}
