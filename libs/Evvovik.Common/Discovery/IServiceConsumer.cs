namespace Evvovik.Discovery
{
    /// <summary>
    /// Consumes discovered services.
    /// </summary>
    public interface IServiceConsumer
    {
    }
}
