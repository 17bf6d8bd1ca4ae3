// Replacement of the Swashbuckle 6.0.0-beta surface that StartupBase calls, which no registry here
// serves; it hands on to Swashbuckle.AspNetCore.
using System.Collections.Generic;

namespace Swashbuckle.Swagger.Model
{
    public class Info
    {
        public string Version { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public Contact Contact { get; set; }
    }

    public class Contact
    {
        public string Name { get; set; }

        public string Email { get; set; }

        public string Url { get; set; }
    }

    public class OAuth2Scheme
    {
        public string Type { get; set; }

        public string Flow { get; set; }

        public string Description { get; set; }

        public string TokenUrl { get; set; }

        public IDictionary<string, string> Scopes { get; set; }
    }

    /// <summary>
    /// Only Example, Description and Type exist here; Swashbuckle's Schema also had Format,
    /// Properties and Items.
    /// </summary>
    public class Schema
    {
        public object Example { get; set; }

        public string Description { get; set; }

        public string Type { get; set; }
    }

    public class SwaggerDocument
    {
        public IList<IDictionary<string, IEnumerable<string>>> Security { get; set; }
    }
}
