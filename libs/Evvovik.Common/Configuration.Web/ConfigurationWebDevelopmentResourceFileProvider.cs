using Microsoft.Extensions.Logging;

namespace Evvovik.Configuration.Web
{
    /// <summary>
    /// Gives the files of the configuration web interface from its project folder while developing.
    /// </summary>
    public class ConfigurationWebDevelopmentResourceFileProvider : IConfigurationWebResourceFileProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationWebDevelopmentResourceFileProvider" /> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="projectPath">The path of the configuration web project.</param>
        public ConfigurationWebDevelopmentResourceFileProvider(ILogger logger, string projectPath)
        {
        }
    }
}
