namespace Evvovik.Net
{
    /// <summary>
    /// Information about the addresses of the network interfaces.
    /// </summary>
    public interface INetworkInterfaceAddressInformation
    {
    }
}
