namespace Evvovik.Logging
{
    /// <summary>
    /// The formats of the log files.
    /// </summary>
    public class LogFormatInfo
    {
        /// <summary>
        /// Builds the Serilog output template of the log files: time, level, source context, message and exception.
        /// </summary>
        public string BuildDefaultFileFormatString() =>
            "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] {SourceContext}: {Message}{NewLine}{Exception}";
    }
}
