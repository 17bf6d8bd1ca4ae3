// Replacement of the Swashbuckle 6.0.0-beta surface that StartupBase calls, which no registry here
// serves; it hands on to Swashbuckle.AspNetCore.
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi.Models;
using Swashbuckle.Swagger.Model;

namespace Swashbuckle.SwaggerGen.Application
{
    public static class SwaggerExtensions
    {
        /// <summary>
        /// Adds the generator of the API documentation.
        /// </summary>
        public static IServiceCollection AddSwaggerGen(this IServiceCollection services, Action<SwaggerGenOptions> setupAction) =>
            SwaggerGenServiceCollectionExtensions.AddSwaggerGen(services, options => setupAction(new SwaggerGenOptions(options)));

        /// <summary>
        /// Serves the API documentation at <paramref name="routeTemplate" />, whose "{apiVersion}" is
        /// the document name; <paramref name="documentFilter" /> may set the security requirements.
        /// </summary>
        public static IApplicationBuilder UseSwagger(this IApplicationBuilder app, Action<HttpRequest, SwaggerDocument> documentFilter, string routeTemplate) =>
            app.UseSwagger(options =>
            {
                options.RouteTemplate = routeTemplate.Replace("{apiVersion}", "{documentName}");
                options.PreSerializeFilters.Add((document, request) =>
                {
                    var swaggerDocument = new SwaggerDocument();
                    documentFilter?.Invoke(request, swaggerDocument);

                    document.SecurityRequirements = swaggerDocument.Security?.Select(requirement =>
                    {
                        var openApiRequirement = new OpenApiSecurityRequirement();
                        foreach (var scheme in requirement)
                        {
                            openApiRequirement.Add(new OpenApiSecurityScheme { Reference = new OpenApiReference { Type = ReferenceType.SecurityScheme, Id = scheme.Key } }, scheme.Value.ToList());
                        }
                        return openApiRequirement;
                    }).ToList();
                });
            });

        /// <summary>
        /// Serves the documentation page at <paramref name="baseRoute" /> for the document at <paramref name="swaggerUrl" />.
        /// </summary>
        public static IApplicationBuilder UseSwaggerUi(this IApplicationBuilder app, string baseRoute, string swaggerUrl) =>
            app.UseSwaggerUI(options =>
            {
                options.RoutePrefix = baseRoute;
                options.SwaggerEndpoint(swaggerUrl, "v1");
            });
    }
}
