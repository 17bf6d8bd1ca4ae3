// Replacement of the Swashbuckle 6.0.0-beta surface that StartupBase calls, which no registry here
// serves; it hands on to Swashbuckle.AspNetCore.
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using Swashbuckle.Swagger.Model;

namespace Swashbuckle.SwaggerGen.Application
{
    /// <summary>
    /// The options of the API documentation, handed on to Swashbuckle.AspNetCore's options.
    /// </summary>
    public class SwaggerGenOptions
    {
        private readonly Swashbuckle.AspNetCore.SwaggerGen.SwaggerGenOptions _options;

        public SwaggerGenOptions(Swashbuckle.AspNetCore.SwaggerGen.SwaggerGenOptions options)
        {
            _options = options;
        }

        public void SingleApiVersion(Info info) => _options.SwaggerDoc(info.Version, new OpenApiInfo
        {
            Version = info.Version,
            Title = info.Title,
            Description = info.Description,
            Contact = info.Contact == null ? null : new OpenApiContact
            {
                Name = info.Contact.Name,
                Email = info.Contact.Email,
                Url = info.Contact.Url == null ? null : new Uri(info.Contact.Url),
            },
        });

        /// <summary>
        /// Only the password flow is carried over; any other Flow gives no flow, whereas
        /// Swashbuckle took the implicit, application and accessCode flows too.
        /// </summary>
        public void AddSecurityDefinition(string name, OAuth2Scheme scheme) => _options.AddSecurityDefinition(name, new OpenApiSecurityScheme
        {
            Type = SecuritySchemeType.OAuth2,
            Description = scheme.Description,
            Flows = new OpenApiOAuthFlows
            {
                Password = scheme.Flow == "password" ? new OpenApiOAuthFlow { TokenUrl = new Uri(scheme.TokenUrl), Scopes = scheme.Scopes } : null,
            },
        });

        public void DescribeAllEnumsAsStrings() => _options.SchemaFilter<EnumsAsStringsSchemaFilter>();

        /// <summary>
        /// The example is always written as a string.
        /// </summary>
        public void MapType<T>(Func<Schema> schemaFactory) => _options.MapType<T>(() =>
        {
            var schema = schemaFactory();
            return new OpenApiSchema
            {
                Type = schema.Type,
                Description = schema.Description,
                Example = schema.Example == null ? null : new OpenApiString(schema.Example.ToString()),
            };
        });

        public void IncludeXmlComments(string xmlDocPath) => _options.IncludeXmlComments(xmlDocPath);

        public void OperationFilter<TFilter>(params object[] parameters) where TFilter : IOperationFilter => _options.OperationFilter<TFilter>(parameters);
    }
}
