namespace Evvovik.Threading
{
    /// <summary>
    /// Default <see cref="IPeriodicTaskFactory" />; the hosting core only registers it.
    /// </summary>
    public class PeriodicTaskFactory : IPeriodicTaskFactory
    {
    }
}
