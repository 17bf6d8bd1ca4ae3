namespace Evvovik.Registration
{
    /// <summary>
    /// Creates service clients.
    /// </summary>
    public interface IServiceClientFactory
    {
    }
}
