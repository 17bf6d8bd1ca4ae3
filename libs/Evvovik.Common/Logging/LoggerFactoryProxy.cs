/*
 * Wraps an ILoggerFactory so that loggers for categories not starting with "Evvovik" drop entries
 * below a configured level, while Evvovik categories pass through unchanged. CreateLogger always
 * asks the inner factory first and only decides whether to wrap the result. Added providers go
 * straight to the inner factory, and disposing the proxy disposes the inner factory too.
 */
using System;
using Microsoft.Extensions.Logging;

namespace Evvovik.Logging
{
    /// <summary>
    /// A logger factory over another one whose loggers of categories outside Evvovik (names not
    /// starting with "Evvovik") log nothing below <see cref="LoggerFactoryProxyOptions.NonEvvovikMaxLogLevel" />.
    /// </summary>
    public class LoggerFactoryProxy : ILoggerFactory
    {
        private readonly ILoggerFactory _loggerFactory;
        private readonly LoggerFactoryProxyOptions _options;

        public LoggerFactoryProxy(ILoggerFactory loggerFactory, LoggerFactoryProxyOptions options)
        {
            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            _loggerFactory = loggerFactory;
            _options = options;
        }

        /// <inheritdoc />
        public ILogger CreateLogger(string categoryName)
        {
            var logger = _loggerFactory.CreateLogger(categoryName);

            // The test is ordinal and case-sensitive: "Evvovik.Discovery" passes as is, while
            // "Microsoft.AspNetCore" and a null category are capped.
            if (categoryName != null && categoryName.StartsWith("Evvovik", StringComparison.Ordinal))
            {
                return logger;
            }

            return new CappedLogger(logger, _options.NonEvvovikMaxLogLevel);
        }

        /// <inheritdoc />
        public void AddProvider(ILoggerProvider provider) => _loggerFactory.AddProvider(provider);

        /// <inheritdoc />
        public void Dispose() => _loggerFactory.Dispose();

        private class CappedLogger : ILogger
        {
            private readonly ILogger _logger;
            private readonly LogLevel _minLevel;

            public CappedLogger(ILogger logger, LogLevel minLevel)
            {
                _logger = logger;
                _minLevel = minLevel;
            }

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                if (IsEnabled(logLevel))
                {
                    _logger.Log(logLevel, eventId, state, exception, formatter);
                }
            }

            /// <summary>
            /// Both checks must hold. With a minimum of Warning, an Information entry is dropped
            /// here even if the inner logger would accept it, and a Warning entry still obeys the
            /// inner logger's own filter.
            /// </summary>
            public bool IsEnabled(LogLevel logLevel) => logLevel >= _minLevel && _logger.IsEnabled(logLevel);

            public IDisposable BeginScope<TState>(TState state) => _logger.BeginScope(state);
        }
    }
}
