namespace Evvovik.HardwareInfo
{
    /// <summary>
    /// Default <see cref="IHardwareFingerprint" />; the hosting core only registers it.
    /// </summary>
    public class HardwareFingerprint : IHardwareFingerprint
    {
    }
}
