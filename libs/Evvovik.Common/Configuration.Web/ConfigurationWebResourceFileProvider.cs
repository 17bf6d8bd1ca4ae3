namespace Evvovik.Configuration.Web
{
    /// <summary>
    /// Default <see cref="IConfigurationWebResourceFileProvider" />; the hosting core only registers it.
    /// </summary>
    public class ConfigurationWebResourceFileProvider : IConfigurationWebResourceFileProvider
    {
    }
}
