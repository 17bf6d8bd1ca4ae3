namespace Evvovik.Net
{
    /// <summary>
    /// Default <see cref="INetworkInterfaceAddressInformation" />; the hosting core only registers it.
    /// </summary>
    public class NetworkInterfaceAddressInformation : INetworkInterfaceAddressInformation
    {
    }
}
