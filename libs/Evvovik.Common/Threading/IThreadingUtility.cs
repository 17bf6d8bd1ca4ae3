namespace Evvovik.Threading
{
    /// <summary>
    /// Threading helpers.
    /// </summary>
    public interface IThreadingUtility
    {
    }
}
