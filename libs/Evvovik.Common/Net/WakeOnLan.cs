namespace Evvovik.Net
{
    /// <summary>
    /// Default <see cref="IWakeOnLan" />; the hosting core only registers it.
    /// </summary>
    public class WakeOnLan : IWakeOnLan
    {
    }
}
