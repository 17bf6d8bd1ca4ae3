namespace Evvovik.Discovery
{
    /// <summary>
    /// Default <see cref="IServiceConsumer" />; the hosting core only registers it.
    /// </summary>
    public class ServiceConsumer : IServiceConsumer
    {
    }
}
