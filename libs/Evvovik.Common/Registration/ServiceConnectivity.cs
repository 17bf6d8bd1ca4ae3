namespace Evvovik.Registration
{
    /// <summary>
    /// Default <see cref="IServiceConnectivity" />; the hosting core only registers it.
    /// </summary>
    public class ServiceConnectivity : IServiceConnectivity
    {
    }
}
