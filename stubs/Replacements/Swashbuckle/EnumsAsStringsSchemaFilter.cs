// Replacement of the Swashbuckle 6.0.0-beta surface that StartupBase calls, which no registry here
// serves; it hands on to Swashbuckle.AspNetCore.
using System;
using System.Linq;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Swashbuckle.SwaggerGen.Application
{
    /// <summary>
    /// Describes enums by the names of their values.
    /// </summary>
    public class EnumsAsStringsSchemaFilter : ISchemaFilter
    {
        public void Apply(OpenApiSchema schema, SchemaFilterContext context)
        {
            if (context.Type.IsEnum)
            {
                schema.Type = "string";
                schema.Format = null;
                schema.Enum = Enum.GetNames(context.Type).Select(name => (IOpenApiAny)new OpenApiString(name)).ToList();
            }
        }
    }
}
