namespace Evvovik.Net
{
    /// <summary>
    /// Information about the network interfaces of this machine.
    /// </summary>
    public interface INetworkInterfaceInformation
    {
    }
}
