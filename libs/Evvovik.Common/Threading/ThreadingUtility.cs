namespace Evvovik.Threading
{
    /// <summary>
    /// Default <see cref="IThreadingUtility" />; the hosting core only registers it.
    /// </summary>
    public class ThreadingUtility : IThreadingUtility
    {
    }
}
