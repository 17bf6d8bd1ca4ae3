namespace Evvovik.Registration
{
    /// <summary>
    /// Creates service providers.
    /// </summary>
    public interface IServiceProviderFactory
    {
    }
}
