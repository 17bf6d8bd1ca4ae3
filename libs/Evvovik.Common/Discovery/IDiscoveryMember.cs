namespace Evvovik.Discovery
{
    /// <summary>
    /// This process as a member of the service discovery.
    /// </summary>
    public interface IDiscoveryMember
    {
    }
}
