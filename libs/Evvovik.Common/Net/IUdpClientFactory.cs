namespace Evvovik.Net
{
    /// <summary>
    /// Creates UDP clients.
    /// </summary>
    public interface IUdpClientFactory
    {
    }
}
