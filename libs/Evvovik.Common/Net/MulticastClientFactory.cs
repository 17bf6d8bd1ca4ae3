namespace Evvovik.Net
{
    /// <summary>
    /// Default <see cref="IMulticastClientFactory" />; the hosting core only registers it.
    /// </summary>
    public class MulticastClientFactory : IMulticastClientFactory
    {
    }
}
