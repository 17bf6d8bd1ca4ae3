/*
 * Forwards every logging call to a wrapped logger that ChangeLogger can swap later, so holders of
 * the proxy pick up the new logger without being rebuilt.
 */
using Microsoft.Extensions.Logging;
using System;

namespace Evvovik.Hosting
{
    internal class TransparentLoggerProxy : ILogger
    {
        private ILogger _logger;

        public TransparentLoggerProxy(ILogger logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }
            _logger = logger;
        }

        /// <summary>
        /// Calls already running keep the logger they read, and later calls use the new one. Null
        /// is refused so forwarding never fails.
        /// </summary>
        public void ChangeLogger(ILogger logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }
            _logger = logger;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) => _logger.Log(logLevel, eventId, state, exception, formatter);

        public bool IsEnabled(LogLevel logLevel) => _logger.IsEnabled(logLevel);

        public IDisposable BeginScope<TState>(TState state) => _logger.BeginScope(state);
    }
}
