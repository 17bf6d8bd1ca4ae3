namespace Evvovik.Net
{
    /// <summary>
    /// Default <see cref="ISubnet" />; the hosting core only registers it.
    /// </summary>
    public class Subnet : ISubnet
    {
    }
}
