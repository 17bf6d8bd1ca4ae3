using Microsoft.Extensions.Logging;

namespace Evvovik.Logging
{
    /// <summary>
    /// Options of the <see cref="LoggerFactoryProxy" />.
    /// </summary>
    public class LoggerFactoryProxyOptions
    {
        /// <summary>
        /// Gets or sets the lowest level that loggers of categories outside Evvovik log.
        /// </summary>
        public LogLevel NonEvvovikMaxLogLevel { get; set; }
    }
}
