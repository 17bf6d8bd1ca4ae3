namespace Evvovik.Threading
{
    /// <summary>
    /// Creates periodic tasks.
    /// </summary>
    public interface IPeriodicTaskFactory
    {
    }
}
