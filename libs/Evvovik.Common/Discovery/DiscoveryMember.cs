namespace Evvovik.Discovery
{
    /// <summary>
    /// Default <see cref="IDiscoveryMember" />; the hosting core only registers it.
    /// </summary>
    public class DiscoveryMember : IDiscoveryMember
    {
    }
}
