namespace Evvovik.Registration
{
    /// <summary>
    /// Default <see cref="IServiceClientFactory" />; the hosting core only registers it.
    /// </summary>
    public class ServiceClientFactory : IServiceClientFactory
    {
    }
}
