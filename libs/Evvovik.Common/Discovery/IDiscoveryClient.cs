namespace Evvovik.Discovery
{
    /// <summary>
    /// A client of the service discovery.
    /// </summary>
    public interface IDiscoveryClient
    {
    }
}
