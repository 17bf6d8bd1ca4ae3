namespace Evvovik
{
    /// <summary>
    /// Default <see cref="IGuidProvider" />; the hosting core only registers it.
    /// </summary>
    public class GuidProvider : IGuidProvider
    {
    }
}
