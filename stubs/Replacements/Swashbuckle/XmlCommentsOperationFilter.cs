// Replacement of the Swashbuckle 6.0.0-beta surface that StartupBase calls, which no registry here
// serves; it hands on to Swashbuckle.AspNetCore.
using System.Xml.XPath;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Swashbuckle.SwaggerGen.Annotations
{
    /// <summary>
    /// Applies the XML comments of a document to the operations.
    /// </summary>
    public class XmlCommentsOperationFilter : IOperationFilter
    {
        private readonly IOperationFilter _filter;

        public XmlCommentsOperationFilter(XPathDocument xmlDoc)
        {
            _filter = new Swashbuckle.AspNetCore.SwaggerGen.XmlCommentsOperationFilter(xmlDoc);
        }

        public void Apply(OpenApiOperation operation, OperationFilterContext context) => _filter.Apply(operation, context);
    }
}
