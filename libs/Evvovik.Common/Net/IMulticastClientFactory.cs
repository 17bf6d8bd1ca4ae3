namespace Evvovik.Net
{
    /// <summary>
    /// Creates multicast clients.
    /// </summary>
    public interface IMulticastClientFactory
    {
    }
}
