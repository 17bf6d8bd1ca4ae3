namespace Evvovik.Configuration.Web
{
    /// <summary>
    /// Gives the files of the configuration web interface.
    /// </summary>
    public interface IConfigurationWebResourceFileProvider
    {
    }
}
