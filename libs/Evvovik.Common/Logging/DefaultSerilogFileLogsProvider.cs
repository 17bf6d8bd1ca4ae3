namespace Evvovik.Logging
{
    /// <summary>
    /// Gives access to the Serilog log files of a directory; the hosting core only registers it.
    /// </summary>
    public class DefaultSerilogFileLogsProvider : ILogsProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultSerilogFileLogsProvider" /> class.
        /// </summary>
        /// <param name="directory">The directory of the log files.</param>
        /// <param name="prefix">The prefix of the log file names.</param>
        public DefaultSerilogFileLogsProvider(string directory, string prefix)
        {
        }
    }
}
