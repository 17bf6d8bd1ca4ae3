namespace Evvovik.Net
{
    /// <summary>
    /// Wakes machines on the local network.
    /// </summary>
    public interface IWakeOnLan
    {
    }
}
