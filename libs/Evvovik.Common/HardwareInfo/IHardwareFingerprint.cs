namespace Evvovik.HardwareInfo
{
    /// <summary>
    /// The fingerprint of this machine's hardware.
    /// </summary>
    public interface IHardwareFingerprint
    {
    }
}
