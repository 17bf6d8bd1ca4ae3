namespace Evvovik.Logging
{
    /// <summary>
    /// Gives access to the log files.
    /// </summary>
    public interface ILogsProvider
    {
    }
}
