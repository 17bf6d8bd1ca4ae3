/*
 * Configures the back end on top of StartupBase: the constructor hands it the scheme and port that
 * Program's DefaultConfigurationProvider read, and the two overrides fill the service container
 * and set up the request pipeline.
 */
using Autofac;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Evvovik.Hosting.Configuration;

namespace Evvovik.Hosting.Host
{
    /// <summary>
    /// The back end's Startup: the default services, the configuration web services and the API documentation.
    /// </summary>
    public class Startup : StartupBase
    {
        /// <summary>
        /// configurationProvider is resolved from the singleton that BuildWebHost registers, so the
        /// host and this Startup work from the same scheme and port.
        /// </summary>
        public Startup(IHostingEnvironment hostingEnvironment, IConfiguration configuration, DefaultConfigurationProvider configurationProvider)
            : base(hostingEnvironment, configuration, configurationProvider.Scheme, configurationProvider.Port)
        {
        }

        protected override void ConfigureServices(ContainerBuilder builder, IServiceCollection services)
        {
            AddDefaultServices<Startup>(builder, services, "backend");
            AddConfigurationWebServices(builder, services);
            ConfigureSwaggerApiDocumentation(builder, services, "Back end", "The hosting core of the Evvovik back end: server and migration lock.", "Evvovik.*.xml");
        }

        protected override void Configure(IApplicationBuilder app) => ConfigureDefaultServices(app);
    }
}
