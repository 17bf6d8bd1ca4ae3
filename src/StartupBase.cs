/*
 * Hosts a web service by building its Autofac container and request pipeline. The public
 * ConfigureServices and Configure entry points call protected virtual hooks that subclasses
 * override. From those hooks a subclass calls helpers such as AddDefaultServices,
 * AddConfigurationWebServices, ConfigureSwaggerApiDocumentation and ConfigureDefaultServices. The
 * helpers share the _mvcBuilder, _isConfigurationWebRegistered and _isSwaggerConfigured fields, so
 * the MVC controller parts and the Swagger middleware come out the same whichever order the
 * service-phase helpers run in. Settings are read through the GetConfigValue family, which throws
 * on missing required values and on malformed numbers, timespans and booleans.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Xml.XPath;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.ObjectPool;
using Microsoft.IdentityModel.Protocols;
using Newtonsoft.Json;
using Serilog;
using Evvovik.Configuration.Web;
using Evvovik.Configuration.Web.Models;
using Evvovik.Discovery;
using Evvovik.Discovery.Configuration;
using Evvovik.Discovery.Sql;
using Evvovik.HardwareInfo;
using Evvovik.Hosting.Controllers;
using Evvovik.Hosting.Filters;
using Evvovik.Hosting.Security;
using Evvovik.IO;
using Evvovik.Json;
using Evvovik.Logging;
using Evvovik.LoggingForwarderService;
using Evvovik.LoggingForwarderService.SeriLog;
using Evvovik.Net;
using Evvovik.Net.Http;
using Evvovik.Registration;
using Evvovik.Security;
using Evvovik.Threading;
using Evvovik.Web;
using Swashbuckle.SwaggerGen.Application;
using Thinktecture.IO;
using Thinktecture.IO.Adapters;
using Thinktecture.Net.NetworkInformation;
using Thinktecture.Net.NetworkInformation.Adapters;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Evvovik.Hosting
{
  /// <summary>
  /// A Startup implementation with default Startup implementation. 
  /// </summary>
  public class StartupBase
  {
    /// <summary>
    /// File name passed to DatabaseDiscoveryConfiguration.Create when the optional
    /// "discoveryJsonFile" setting is missing.
    /// </summary>
    const string _DEFAULT_DISCOVERY_FILE_NAME = "discovery.json";
    /// <summary>
    /// Relative path used for the configuration web resources in Development when
    /// "devWebroot:configweb" is not set.
    /// </summary>
    const string _DEFAULT_CONFIG_WEB_PATH = "../../Shared/Evvovik.Configuration.Web/wwwroot/";
    protected readonly IHostingEnvironment HostingEnvironment;
    protected readonly IConfiguration Configuration;
    /// <summary>
    /// Scheme and port are not validated here; WebApiSettings is registered only when the scheme is
    /// not blank.
    /// </summary>
    readonly string _scheme;
    readonly int _port;

    /// <summary>
    /// Instance of the application container.
    /// </summary>
    protected IContainer ApplicationContainer { get; private set; }

    /// <summary>
    /// Set by ConfigureSwaggerApiDocumentation and read by ConfigureDefaultServices, so Swagger
    /// must be configured during the service phase for its middleware to be added.
    /// </summary>
    bool _isSwaggerConfigured = false;
    /// <summary>
    /// Null until AddDefaultServices has called AddMvc; AddConfigurationWebServices checks it to
    /// decide whether it can add the controller assembly right away.
    /// </summary>
    IMvcBuilder _mvcBuilder;
    /// <summary>
    /// Set by AddConfigurationWebServices so that a later AddDefaultServices still adds the
    /// configuration web controllers once MVC exists.
    /// </summary>
    bool _isConfigurationWebRegistered;

    /// <summary>
    /// Initializes a new instance of the <see cref="StartupBase" /> class.
    /// </summary>
    /// <param name="hostingEnvironment">The hosting environment.</param>
    /// <param name="configuration">The configuration.</param>
    /// <param name="scheme">The scheme.</param>
    /// <param name="port">The port.</param>
    /// <exception cref="System.ArgumentNullException">
    /// hostingEnvironment
    /// or
    /// configuration
    /// </exception>
    public StartupBase(IHostingEnvironment hostingEnvironment, IConfiguration configuration, string scheme, int port)
    {
      // Scheme and port may be empty or zero; only the environment and configuration are required.
      if (hostingEnvironment == null)
        throw new ArgumentNullException(nameof(hostingEnvironment));
      if (configuration == null)
        throw new ArgumentNullException(nameof(configuration));

      this.HostingEnvironment = hostingEnvironment;
      this.Configuration = configuration;
      _scheme = scheme;
      _port = port;
    }

    /// <summary>
    /// Configures the services.
    /// </summary>
    /// <param name="services">The services.</param>
    /// <returns></returns>
    public IServiceProvider ConfigureServices(IServiceCollection services)
    {
      // Set before the subclass hook runs because AddDefaultServices calls
      // JsonConvert.DefaultSettings() to build its MVC formatters, so IP address and endpoint
      // values serialize through these converters.
      JsonConvert.DefaultSettings = () => new JsonSerializerSettings { Converters = { new IpAddressConverter(), new IpEndpointConverter() } };

      var builder = new ContainerBuilder();

      // The subclass registers everything into the collection first, then Populate copies those
      // registrations into Autofac before Build, so anything added to services after Build would
      // be ignored.
      ConfigureServices(builder, services);
      builder.Populate(services);
      ApplicationContainer = builder.Build();

      return new AutofacServiceProvider(ApplicationContainer);
    }

    /// <summary>
    /// Configures the specified application.
    /// </summary>
    /// <param name="app">The application.</param>
    /// <param name="appLifetime">The application lifetime.</param>
    public void Configure(IApplicationBuilder app, IApplicationLifetime appLifetime)
    {
      if (app == null)
        throw new ArgumentNullException(nameof(app));
      if (appLifetime == null)
        throw new ArgumentNullException(nameof(appLifetime));

      Configure(app);

      // The container is built in ConfigureServices and disposed only when the host has stopped;
      // the null-conditional covers a Configure call without a built container.
      appLifetime.ApplicationStopped.Register(() => ApplicationContainer?.Dispose());
    }

    /// <summary>
    /// Configures the services.
    /// </summary>
    /// <param name="builder">The builder.</param>
    /// <param name="services">The services.</param>
    protected virtual void ConfigureServices(ContainerBuilder builder, IServiceCollection services) { }

    /// <summary>
    /// Configures the application.
    /// </summary>
    /// <param name="app">The application.</param>
    protected virtual void Configure(IApplicationBuilder app) { }

    /// <summary>
    /// Adds the services which are typical for every server application.
    /// </summary>
    /// <param name="builder">The builder.</param>
    /// <param name="services">The services.</param>
    /// <param name="logFilePrefix">The log prefix.</param>
    protected void AddDefaultServices<TLog>(ContainerBuilder builder, IServiceCollection services, string logFilePrefix)
    {
      var logProxy = new TransparentLoggerProxy(CreateTempLogger<TLog>(logFilePrefix));
      services.AddSingleton<ILogger>(logProxy);

      services.AddSingleton<MigrationLock>();

      services.AddSingleton<MimeTypeLookup>();

      services.AddSingleton<IPath, PathAdapter>();
      services.AddSingleton<IGuidProvider, GuidProvider>();
      services.AddSingleton<IJsonUtility, JsonUtility>();
      services.AddSingleton<IFile, FileAdapter>();
      services.AddSingleton<IDirectory, DirectoryAdapter>();
      services.AddSingleton<IFileSystem, FileSystem>();
      services.AddSingleton<INetworkInterfaceInformation, NetworkInterfaceInformation>();
      services.AddSingleton<INetworkInterfaceAddressInformation, NetworkInterfaceAddressInformation>();
      services.AddSingleton<IDateTimeProvider, DateTimeProvider>();
      services.AddSingleton<IHardwareFingerprint, HardwareFingerprint>();

      services.AddSingleton<IDiscoveryMember, DiscoveryMember>();
      services.AddTransient<IDiscoveryClient, DiscoveryClient>();
      services.AddTransient<IDiscoverer, DiscoveryClient>();

      services.AddTransient<IServiceConsumer, ServiceConsumer>();
      services.AddTransient<Evvovik.Configuration.Web.Services.IAuthenticationServerDiscovery, AuthenticationServiceDiscovery>();
      services.AddSingleton<LoggingForwarderServiceDiscovery>();
      services.AddSingleton<DiscoveryRuntimeInfo>();

      services.AddSingleton<IPortInfo, PortInfo>();
      services.AddSingleton<IMulticastClientFactory, MulticastClientFactory>();
      services.AddSingleton<ISocketFactory, SocketFactory>();
      services.AddSingleton<IUdpClientFactory, UdpClientFactory>();
      services.AddSingleton<ISubnet, Subnet>();
      services.AddTransient<IWakeOnLan, WakeOnLan>();
      services.AddTransient<IThreadingUtility, ThreadingUtility>();
      services.AddTransient<IPeriodicTaskFactory, PeriodicTaskFactory>();
      services.AddTransient<IMimeTypeLookup, MimeTypeLookup>();
      services.AddSingleton<IServiceConnectivity, ServiceConnectivity>();
      // The filters are registered as scoped services because the MVC options below add them by
      // type, so a filter instance is resolved from the container for each request scope.
      services.AddScoped<EvvovikExceptionFilter>();
      services.AddScoped<EvvovikActionFilter>();


      services.AddSingleton<IDocumentRetriever, EvvovikHttpDocumentRetriever>();
      // TryAdd keeps any accessor that a subclass registered earlier.
      services.TryAddSingleton<IHttpContextAccessor, HttpContextAccessor>();

      services.AddSingleton<IRegistrationClientFactory, RegistrationClientFactory>();
      services.AddSingleton<IServiceClientFactory, ServiceClientFactory>();
      services.AddSingleton<IServiceProviderFactory, ServiceProviderFactory>();

      if (!String.IsNullOrWhiteSpace(_scheme))
        services.AddSingleton(new WebApiSettings(_scheme, _port));

      // The factory runs on first resolution, not here. With a configured server certificate,
      // clients are built to pin its public key in Base64. Otherwise the default factory is used.
      services.AddSingleton<IHttpClientFactory>((provider) =>
      {
        var serverCertificate = TryGetServerCertificate();
        if (serverCertificate != null)
          return new ServerCertificatePinningHttpClientFactory(Convert.ToBase64String(serverCertificate.GetPublicKey()));

        return new DefaultHttpClientFactory();
      });

      // Create default discovery database configuration and context
      AddScopedDatabaseContext<DiscoveryDatabaseContext>(builder, services, "Data:DefaultConnection:ConnectionString");
      // Resolving the discovery configuration applies pending database migrations first, then
      // loads from the configured JSON file or "discovery.json".
      services.AddSingleton<IDiscoveryConfiguration>((provider) =>
      {
        var databaseContext = provider.GetService<DiscoveryDatabaseContext>();
        databaseContext.ApplyMigrations();

        var discoveryJsonFile = GetConfigValue("discoveryJsonFile", true) ?? _DEFAULT_DISCOVERY_FILE_NAME;
        return DatabaseDiscoveryConfiguration.Create(databaseContext, discoveryJsonFile);
      });

      // A provider is built from the registrations so far, only to get the discoverer that the log
      // forwarding sink needs; this happens before the Autofac container exists.
      var provider = services.BuildServiceProvider();
      var discoverer = provider.GetRequiredService<IDiscoverer>();

      var logger = ConfigureLoggingService<TLog>(services, logFilePrefix, discoverer);
      logProxy.ChangeLogger(logger);

      services.AddSingleton<ServiceRegistrationClientMediator>();

      services.AddCors();

      _mvcBuilder = services
        .AddMvc(
          (options) =>
          {
            // Endpoint routing is turned off because ConfigureDefaultServices uses UseMvc, which
            // ASP.NET Core allows only in that mode.
            options.EnableEndpointRouting = false;
            options.Filters.AddService(typeof(EvvovikActionFilter));
            options.Filters.AddService(typeof(EvvovikExceptionFilter));

            // replace JSON formatter with custom variant
            options.OutputFormatters.Clear();
            options.OutputFormatters.Add(new NewtonsoftJsonOutputFormatter(JsonConvert.DefaultSettings(), ArrayPool<char>.Create(), options, new Microsoft.AspNetCore.Mvc.MvcNewtonsoftJsonOptions()));

            options.InputFormatters.RemoveType<NewtonsoftJsonInputFormatter>();
            options.InputFormatters.Add(new NewtonsoftJsonInputFormatter(logger, JsonConvert.DefaultSettings(), ArrayPool<char>.Create(), new DefaultObjectPoolProvider(), options, new Microsoft.AspNetCore.Mvc.MvcNewtonsoftJsonOptions()));

            // Keeps model validation from descending into the properties of IPAddress values bound
            // from requests.
            options.ModelMetadataDetailsProviders.Add(new SuppressChildValidationMetadataProvider(typeof(IPAddress)));
          }
        )
        .AddApplicationPart(typeof(ServerController).GetTypeInfo().Assembly)
        .AddNewtonsoftJson((options) => {
          // Setting the naming strategy to null keeps property names as declared instead of the
          // camel case that AddNewtonsoftJson applies by default; the check skips resolvers of
          // other types.
          var resolver = options.SerializerSettings.ContractResolver as Newtonsoft.Json.Serialization.DefaultContractResolver;
          if (resolver != null)
            resolver.NamingStrategy = null;
        });

      // Covers AddConfigurationWebServices having run before this method, when no MVC builder
      // existed yet.
      if (_isConfigurationWebRegistered)
        RegisterConfigurationWebControllers();
    }

    /// <summary>
    /// Builds the short-lived logger used until the forwarding logger is ready. "logging:directory"
    /// is required, so a blank value throws before any file is touched. The doubled braces produce
    /// a literal "{Date}" placeholder, which the rolling file sink fills with the date. For prefix
    /// "api-" this gives "api-LFS_sink_{Date}.txt", so its files are kept apart from the final
    /// "api-{Date}.txt" files.
    /// </summary>
    ILogger CreateTempLogger<TLog>(string logFilePrefix)
    {
      var logFilesLocation = Path.GetFullPath(GetConfigValue("logging:directory", false));

      // The directory is created here if missing, so the later file sinks can write without
      // checking.
      if (!String.IsNullOrWhiteSpace(logFilesLocation) && !Directory.Exists(logFilesLocation))
        Directory.CreateDirectory(logFilesLocation);

      var logFilePath = Path.GetFullPath(Path.Combine(logFilesLocation, $"{logFilePrefix}LFS_sink_{{Date}}.txt"));
      var logTemplate = new LogFormatInfo().BuildDefaultFileFormatString();
      var proxyOptions = GetLoggerFactoryProxyOptions();

      var loggerConfig = CreateLoggerConfig(logFilePath, logTemplate);

      var loggerFactory = new LoggerFactoryProxy(new LoggerFactory(), proxyOptions);
      loggerFactory.AddSerilog(loggerConfig.CreateLogger());
      // The logger category is the name of the assembly that declares TLog, matching the category
      // used by the final logger.
      return loggerFactory.CreateLogger(typeof(TLog).GetTypeInfo().Assembly.GetName().Name);
    }

    /// <summary>
    /// Adds the services of the configuration web interface.
    /// </summary>
    /// <param name="builder">The builder.</param>
    /// <param name="services">The services.</param>
    protected void AddConfigurationWebServices(ContainerBuilder builder, IServiceCollection services)
    {
      // In Development the resources are served from a project folder on disk, taken from settings
      // or the default relative path; elsewhere the standard provider is used.
      if (HostingEnvironment.IsDevelopment())
      {
        var projectPath = GetConfigValue("devWebroot:configweb", true) ?? _DEFAULT_CONFIG_WEB_PATH;
        services.AddSingleton<IConfigurationWebResourceFileProvider>(provider => new ConfigurationWebDevelopmentResourceFileProvider(provider.GetRequiredService<ILogger>(), projectPath));
      }
      else
        services.AddSingleton<IConfigurationWebResourceFileProvider, ConfigurationWebResourceFileProvider>();

      //Register configurationweb controller asembly if mvc builder initialized. This is crucial if method AddConfigurationWebServices will be called AFTER AddDefaultServices.
      if (_mvcBuilder != null)
        RegisterConfigurationWebControllers();

      _isConfigurationWebRegistered = true;
    }

    /// <summary>
    /// Adds the assembly of the configuration web controllers to MVC; it dereferences _mvcBuilder,
    /// so it may run only after AddMvc.
    /// </summary>
    void RegisterConfigurationWebControllers()
    {
      _mvcBuilder.AddApplicationPart(typeof(Evvovik.Configuration.Web.Controllers.SystemController).GetTypeInfo().Assembly);
    }

    /// <summary>
    /// Configures the swagger API documentation.
    /// </summary>
    /// <param name="builder">The builder.</param>
    /// <param name="services">The services.</param>
    /// <param name="title">The title.</param>
    /// <param name="description">The description.</param>
    /// <param name="fileSearchPatterns">The file search patterns.</param>
    protected void ConfigureSwaggerApiDocumentation(ContainerBuilder builder, IServiceCollection services, string title, string description, params string[] fileSearchPatterns)
    {
      ConfigureSwaggerApiDocumentation(builder, services, title, description, null, fileSearchPatterns);
    }

    /// <summary>
    /// Configures the swagger API documentation.
    /// </summary>
    /// <param name="builder">The builder.</param>
    /// <param name="services">The services.</param>
    /// <param name="title">The title.</param>
    /// <param name="description">The description.</param>
    /// <param name="callback">Additional configuration of the swagger options.</param>
    /// <param name="fileSearchPatterns">The file search patterns.</param>
    protected void ConfigureSwaggerApiDocumentation(ContainerBuilder builder, IServiceCollection services, string title, string description, Action<SwaggerGenOptions> callback, params string[] fileSearchPatterns)
    {
      var executionLocation = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
      // XML documentation files are found by matching each pattern in the entry assembly's
      // directory; a pattern that matches nothing adds no files, and a null directory yields an
      // empty list.
      var files = executionLocation == null ? new List<string>() : fileSearchPatterns.SelectMany((pattern) => Directory.GetFiles(executionLocation, pattern)).ToList();

      services.AddSwaggerGen((options) =>
      {
        options.SingleApiVersion(new Swashbuckle.Swagger.Model.Info()
        {
          Version = "v1",
          Title = title,
          Description = description,
          Contact = new Swashbuckle.Swagger.Model.Contact
          {
            Name = "Evvovik",
            Email = "contact@company.example",
            Url = "http://www.company.example/",
          },
        });

        // The OAuth password flow definition is added only when a token endpoint is configured;
        // without it the docs show no token form.
        var tokenEndpoint = GetConfigValue("swagger:tokenEndpoint", true);

        if (!String.IsNullOrWhiteSpace(tokenEndpoint))
        {
          options.AddSecurityDefinition("bearer", new Swashbuckle.Swagger.Model.OAuth2Scheme
          {
            Type = "oauth2",
            Flow = "password",
            Description = "OAuth token authentication",
            TokenUrl = tokenEndpoint,
            Scopes = new System.Collections.Generic.Dictionary<string, string>
            {
              { "openid", "openid" },
              { "sironaconfiguration", "Evvovik Configuration" },
            },
          });
        }

        // Enums appear as their names in the generated schema, not as numbers.
        options.DescribeAllEnumsAsStrings();

        // IPAddress is documented as a plain string with an example, in line with the JSON
        // converter that serializes it as text.
        options.MapType<IPAddress>(() => new Swashbuckle.Swagger.Model.Schema
        {
          Example = "127.0.0.1",
          Description = "IP Address",
          Type = "string",
        });

        // The subclass callback runs after the defaults, so it can override them, and before the
        // XML comment files are added.
        callback?.Invoke(options);

        foreach (var file in files)
          options.IncludeXmlComments(file);

        LoadXmlDocsFromAssemblies(options);
      });

      _isSwaggerConfigured = true;
    }

    /// <summary>
    /// Picks the assemblies referenced by this one whose names begin with one of the three listed
    /// prefixes, and loads each by name.
    /// </summary>
    List<Assembly> GetAssembliesWithDocs()
    {
      var referencedAssemblyNames = Assembly.GetExecutingAssembly().GetReferencedAssemblies().Select((a) => a.Name).ToList();
      var docAssemblyNames = referencedAssemblyNames.Where((n) => n.StartsWith("Evvovik.") || n.StartsWith("Blake2") || n.StartsWith("Librsync"));
      var docAssemblies = docAssemblyNames.Select((n) => Assembly.Load(new AssemblyName(n)));

      return docAssemblies.Where((a) => a != null).ToList();
    }

    void LoadXmlDocsFromAssemblies(SwaggerGenOptions options)
    {
      var executionAssemblies = GetAssembliesWithDocs();

      foreach (var assembly in executionAssemblies)
      {
        // Documentation is read from an embedded resource named after the assembly plus
        // ".CodeDocs.xml"; assemblies without that resource are skipped.
        using (var stream = assembly.GetManifestResourceStream($"{assembly.GetName().Name}.CodeDocs.xml"))
        {
          if (stream != null)
          {
            var doc = new XPathDocument(stream);

            options.OperationFilter<Swashbuckle.SwaggerGen.Annotations.XmlCommentsOperationFilter>(doc);
          }
        }
      }
    }

    /// <summary>
    /// Builds the final logger. It writes to the console and a rolling file named prefix +
    /// "{Date}.txt", and forwards to the discovered logging service unless "logging:disableLFS" is
    /// true. It also registers ILogsProvider with the same directory and prefix so the log files
    /// can be listed later.
    /// </summary>
    ILogger ConfigureLoggingService<TLog>(IServiceCollection services, string logFilePrefix, IDiscoverer discoverer)
    {
      if (services == null)
        throw new ArgumentNullException(nameof(services));
      if (logFilePrefix == null)
        throw new ArgumentNullException(nameof(logFilePrefix));

      var logFilesLocation = Path.GetFullPath(GetConfigValue("logging:directory", false));
      Console.WriteLine("Logging directory: " + logFilesLocation);

      var logFormat = new LogFormatInfo().BuildDefaultFileFormatString();

      services.AddSingleton<ILogsProvider>(new DefaultSerilogFileLogsProvider(logFilesLocation, logFilePrefix));
      var proxyOptions = GetLoggerFactoryProxyOptions();

      var logFilePath = Path.GetFullPath(Path.Combine(logFilesLocation, logFilePrefix + "{Date}.txt"));
      var loggerConfig = CreateLoggerConfig(logFilePath, logFormat);
      var disableLFS = GetConfigValueAsBoolean("logging:disableLFS", true);
      // A missing or blank setting gives null, which counts as false, so forwarding is on by
      // default; only an explicit "true" turns it off.
      if (!disableLFS.GetValueOrDefault())
        loggerConfig.WriteTo.LoggingForwarder(discoverer);

      // Sets the global Serilog logger as well, so code using the static Log class writes to the
      // same sinks.
      Serilog.Log.Logger = loggerConfig.CreateLogger();

      var loggerFactory = new LoggerFactoryProxy(new LoggerFactory(), proxyOptions);
      loggerFactory.AddSerilog(Serilog.Log.Logger);

      services.AddSingleton<ILoggerFactory>(loggerFactory);
      // Replace swaps out the earlier proxy registration for ILogger. From now on each resolution
      // creates a new logger from the registered factory under the TLog assembly's category.
      services.Replace(new ServiceDescriptor(typeof(ILogger), (provider) => provider.GetRequiredService<ILoggerFactory>().CreateLogger(typeof(TLog).GetTypeInfo().Assembly.GetName().Name), ServiceLifetime.Transient));

      Serilog.Log.Logger.Information("EnvironmentName: {EnvironmentName}", HostingEnvironment.EnvironmentName);
      return loggerFactory.CreateLogger(typeof(TLog).GetTypeInfo().Assembly.GetName().Name);
    }

    /// <summary>
    /// Shared by the temporary and the final logger. The level comes from "logging:level" through
    /// case-sensitive Enum.TryParse, so "Information" works but "info" or a missing value falls
    /// back to Debug. The file limit is 1024³ = 1,073,741,824 bytes per file, and a null retained
    /// count means old files are never deleted by the sink.
    /// </summary>
    private LoggerConfiguration CreateLoggerConfig(string logFilePath, string logTemplate)
    {
      var logLevelValue = GetConfigValue("logging:level", true);

      if (!Enum.TryParse<Serilog.Events.LogEventLevel>(logLevelValue, out var logLevel))
        logLevel = Serilog.Events.LogEventLevel.Debug;

      return new LoggerConfiguration()
        .Destructure.AsScalar<IPAddress>()
        .Destructure.AsScalar<Thinktecture.Net.Adapters.IPAddressAdapter>()
        .Destructure.AsScalar<IPEndPoint>()
        .Destructure.AsScalar<Thinktecture.Net.Adapters.IPEndPointAdapter>()
        .MinimumLevel.Is(logLevel)
        .WriteTo.LiterateConsole(outputTemplate: "[{Timestamp:HH:mm:ss} {Level}] {Message}{NewLine}{Exception}")
        .WriteTo.RollingFile(logFilePath, outputTemplate: logTemplate, fileSizeLimitBytes: 1024 * 1024 * 1024, retainedFileCountLimit: null);
    }

    /// <summary>
    /// Reads the maximum level for the proxy's NonEvvovikMaxLogLevel option, defaulting to Debug
    /// when the setting is missing or not an exact LogLevel name.
    /// </summary>
    private LoggerFactoryProxyOptions GetLoggerFactoryProxyOptions()
    {
      var logLevelValue = GetConfigValue("logging:nonEvvovikMaxLogLevel", true);

      if (!Enum.TryParse<Microsoft.Extensions.Logging.LogLevel>(logLevelValue, out var nonEvvovikMaxLogLevel))
        nonEvvovikMaxLogLevel = Microsoft.Extensions.Logging.LogLevel.Debug;

      return new LoggerFactoryProxyOptions { NonEvvovikMaxLogLevel = nonEvvovikMaxLogLevel };
    }

    /// <summary>
    /// Configures the default services.
    /// </summary>
    /// <param name="app">The application.</param>
    protected void ConfigureDefaultServices(IApplicationBuilder app)
    {
      // The discovery context is scoped, so a scope is created to resolve it and to dispose it
      // after migrations are applied at startup.
      using (var scope = app.ApplicationServices.GetRequiredService<IServiceScopeFactory>().CreateScope())
      {
        var discoveryDatabaseContext = scope.ServiceProvider.GetRequiredService<Evvovik.Discovery.Sql.DiscoveryDatabaseContext>();
        discoveryDatabaseContext.ApplyMigrations();
      }

      // Middleware runs in the order registered: CORS, then authentication, then MVC. CORS here
      // admits any origin, header and method.
      app.UseCors(builder => builder.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod());
      // The optional "authentication:requireHttpsMetadata" flag is passed through as a nullable
      // value, which is null when the setting is missing.
      app.UseEvvovikAuthentication(GetConfigValueAsBoolean("authentication:requireHttpsMetadata", true));
      app.UseMvc();

      if (_isSwaggerConfigured)
      {
        app.UseSwagger((req, doc) => doc.Security = new List<IDictionary<string, IEnumerable<string>>> {
            new Dictionary<string, IEnumerable<string>> { { "bearer", Enumerable.Empty<string>() } },
          }, "swagger/{apiVersion}/swagger.json");
        app.UseSwaggerUi("docs", "/swagger/v1/swagger.json");

        // Registered after UseMvc, so it only sees requests MVC did not handle. A request for "/"
        // or "/api/v2/" is redirected to the Swagger UI at "/docs", and any other path goes on
        // down the pipeline.
        app.Use(async (context, next) =>
        {
          if (context.Request.Path == "/" || context.Request.Path == "/api/v2/")
          {
            context.Response.Redirect("/docs");
          }
          else
            await next();
        });
      }
    }

    /// <summary>
    /// Adds a scoped <see cref="Microsoft.EntityFrameworkCore.DbContext"/> with the connection string read from the specified config key.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="builder">The builder.</param>
    /// <param name="services">The services.</param>
    /// <param name="configKey">The configuration key.</param>
    /// <param name="fallbackConnectionString">The fallback connection string.</param>
    protected void AddScopedDatabaseContext<T>(ContainerBuilder builder, IServiceCollection services, string configKey, string fallbackConnectionString = null)
      where T : Microsoft.EntityFrameworkCore.DbContext
    {
      // The configured value wins over the fallback; if both are blank the method throws, naming
      // the key.
      var connString = GetConfigValue(configKey, true) ?? fallbackConnectionString;

      if (String.IsNullOrWhiteSpace(connString))
        throw new Exception($"Connection string \"{configKey}\" cannot be null or empty.");

      // AddDbContext registers the context with scoped lifetime, backed by SQLite with the
      // resolved connection string.
      services.AddDbContext<T>((options) => options.UseSqlite(connString));
    }

    /// <summary>
    /// Gets the int from the configuration with the specified section name.
    /// If config value not found, will throw an exception. Use GetConfigValueAsInt(sectionName, true) if
    /// no exception should be thrown if config value does not exists.
    /// </summary>
    /// <param name="sectionName">Name of the section.</param>
    /// <returns></returns>
    protected int GetConfigValueAsInt(string sectionName)
    {
      // The inner call is non-optional, so a blank value throws before .Value is reached; the
      // result is never null here.
      return GetConfigValueAsInt(sectionName, false).Value;
    }

    /// <summary>
    /// Gets the int from the configuration with the specified section name.
    /// </summary>
    /// <param name="sectionName">Name of the section.</param>
    /// <param name="isOptional">if set to <c>true</c> [is optional].</param>
    /// <returns></returns>
    protected int? GetConfigValueAsInt(string sectionName, bool isOptional)
    {
      // A blank value returns null only when optional; otherwise GetConfigValue has already
      // thrown. "30" yields 30, while "abc" or "3.5" throws FormatException.
      var value = GetConfigValue(sectionName, isOptional);

      if (String.IsNullOrWhiteSpace(value))
        return null;

      if (!int.TryParse(value, out int intValue))
        throw new FormatException("The value of the configuration \"" + sectionName + "\" is not a valid integer.");

      return intValue;
    }

    /// <summary>
    /// Gets the <see cref="TimeSpan"/> from the configuration with the specified section name.
    /// If config value not found, will throw an exception. Use GetConfigValueAsTimespan(sectionName, true) if
    /// no exception should be thrown if config value does not exists.
    /// </summary>
    /// <param name="sectionName">Name of the section.</param>
    /// <returns></returns>
    protected TimeSpan GetConfigValueAsTimespan(string sectionName)
    {
      return GetConfigValueAsTimespan(sectionName, false).Value;
    }

    /// <summary>
    /// Gets the <see cref="TimeSpan"/> from the configuration with the specified section name.
    /// </summary>
    /// <param name="sectionName">Name of the section.</param>
    /// <param name="isOptional">if set to <c>true</c> [is optional].</param>
    /// <returns></returns>
    protected TimeSpan? GetConfigValueAsTimespan(string sectionName, bool isOptional)
    {
      // Uses TimeSpan.TryParse, so "00:05:00" is five minutes and "1.02:00:00" is one day and two
      // hours; unparseable text throws FormatException.
      var value = GetConfigValue(sectionName, isOptional);

      if (String.IsNullOrWhiteSpace(value))
        return null;

      if (!TimeSpan.TryParse(value, out TimeSpan timeSpanValue))
        throw new FormatException("The value of the configuration \"" + sectionName + "\" is not a valid timespan.");

      return timeSpanValue;
    }

    /// <summary>
    /// Gets the boolean from the configuration with the specified section name.
    /// </summary>
    /// <param name="sectionName">Name of the section.</param>
    /// <returns></returns>
    protected bool? GetConfigValueAsBoolean(string sectionName)
    {
      // The inner call requires a value, so .Value is taken from a parsed boolean and the nullable
      // result always holds true or false.
      return GetConfigValueAsBoolean(sectionName, false).Value;
    }

    /// <summary>
    /// Gets the boolean from the configuration with the specified section name.
    /// </summary>
    /// <param name="sectionName">Name of the section.</param>
    /// <param name="isOptional">if set to <c>true</c> [is optional].</param>
    /// <returns></returns>
    protected bool? GetConfigValueAsBoolean(string sectionName, bool isOptional)
    {
      var value = GetConfigValue(sectionName, isOptional);

      if (String.IsNullOrWhiteSpace(value))
        return null;

      // bool.TryParse accepts "true" or "false" in any letter case, but not "1", "0" or "yes",
      // which throw.
      if (!bool.TryParse(value, out bool boolValue))
        throw new FormatException("The value of the configuration \"" + sectionName + "\" is not a valid boolean.");

      return boolValue;
    }

    /// <summary>
    /// Gets the string from the configuration with the specified section name.
    /// If an empty string is allowed, set canBeNullOrEmpty to true.
    /// </summary>
    /// <param name="sectionName">Name of the section.</param>
    /// <param name="canBeNullOrEmpty">if set to <c>true</c> [can be null or empty].</param>
    /// <returns></returns>
    /// <exception cref="System.Exception"></exception>
    protected string GetConfigValue(string sectionName, bool canBeNullOrEmpty = false)
    {
      // Section names use colon-separated paths such as "logging:directory".
      var section = Configuration.GetSection(sectionName);

      if (section == null)
        throw new Exception("Configuration \"" + sectionName + "\" not found.");

      // Unless blanks are allowed, null, empty or whitespace-only values throw. When allowed, the
      // raw value, possibly null, is returned.
      if (!canBeNullOrEmpty && String.IsNullOrWhiteSpace(section.Value))
        throw new Exception("The value of the configuration \"" + sectionName + "\" must not be empty.");

      return section.Value;
    }

    /// <summary>
    /// Gets the string from the configuration with the specified section name.
    /// </summary>
    /// <param name="sectionName">Name of the section.</param>
    /// <returns></returns>
    protected string GetConfigValueOrDefault(string sectionName)
    {
      // Unlike GetConfigValue, this never validates or throws for a missing value; it returns
      // whatever the section holds, including null.
      var section = Configuration.GetSection(sectionName);
      return section?.Value;
    }

    /// <summary>
    /// The path and password must be configured together. Both present loads the certificate from
    /// the file, both blank returns null, and only one present throws.
    /// </summary>
    X509Certificate2 TryGetServerCertificate()
    {
      var certPath = GetConfigValue("server:certPath", true);
      var certPassword = GetConfigValue("server:certPassword", true);

      if (!String.IsNullOrWhiteSpace(certPath) && !String.IsNullOrWhiteSpace(certPassword))
        return new X509Certificate2(certPath, certPassword);

      if (String.IsNullOrWhiteSpace(certPath) && String.IsNullOrWhiteSpace(certPassword))
        return null;

      throw new Exception("Configuration of server certificate and certificate password must be both either empty or not.");
    }
  }
}
