namespace Evvovik.Net
{
    /// <summary>
    /// Default <see cref="IUdpClientFactory" />; the hosting core only registers it.
    /// </summary>
    public class UdpClientFactory : IUdpClientFactory
    {
    }
}
