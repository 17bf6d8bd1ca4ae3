namespace Evvovik.Net
{
    /// <summary>
    /// Subnet calculations.
    /// </summary>
    public interface ISubnet
    {
    }
}
