namespace Evvovik.Discovery
{
    /// <summary>
    /// Runtime state of the service discovery; the hosting core only registers it.
    /// </summary>
    public class DiscoveryRuntimeInfo
    {
    }
}
