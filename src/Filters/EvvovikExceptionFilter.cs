/*
 * Logs each unhandled MVC action exception at error level with its stack. It does not mark the
 * exception handled, so the normal error response still follows.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using System;

namespace Evvovik.Hosting.Filters
{
    /// <summary>
    /// A Evvovik server exception filter, that logs unhandled exceptions.
    /// </summary>
    public class EvvovikExceptionFilter : IExceptionFilter
    {
        private readonly ILogger _logger;

        /// <inheritdoc />
        public EvvovikExceptionFilter(ILogger logger)
        {
            // Fails fast at construction so OnException never meets a null logger.
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            _logger = logger;
        }

        /// <inheritdoc />
        public void OnException(ExceptionContext context) => _logger.LogError(default, context.Exception, "Unhandled exception");
    }
}
