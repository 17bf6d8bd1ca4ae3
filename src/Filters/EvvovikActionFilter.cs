using Microsoft.AspNetCore.Mvc.Filters;
using Evvovik.Registration;

namespace Evvovik.Hosting.Filters
{
    /// <summary>
    /// Marks every MVC action response as coming from a Evvovik service.
    /// </summary>
    public class EvvovikActionFilter : IActionFilter
    {
        /// <summary>
        /// Called before action.
        /// </summary>
        /// <param name="context">The context.</param>
        public void OnActionExecuting(ActionExecutingContext context)
        {
        }

        /// <summary>
        /// Called after action.
        /// </summary>
        /// <param name="context">The context.</param>
        public void OnActionExecuted(ActionExecutedContext context) =>
            context.HttpContext?.Response?.Headers.Add(ServiceClientBase.FromEvvovikServiceActionHeader, "true");
    }
}
