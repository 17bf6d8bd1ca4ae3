namespace Evvovik.Registration
{
    /// <summary>
    /// Default <see cref="IServiceProviderFactory" />; the hosting core only registers it.
    /// </summary>
    public class ServiceProviderFactory : IServiceProviderFactory
    {
    }
}
