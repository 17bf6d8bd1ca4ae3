namespace Evvovik.Net
{
    /// <summary>
    /// Default <see cref="INetworkInterfaceInformation" />; the hosting core only registers it.
    /// </summary>
    public class NetworkInterfaceInformation : INetworkInterfaceInformation
    {
    }
}
