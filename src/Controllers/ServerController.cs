using Microsoft.AspNetCore.Mvc;
using Evvovik.Discovery.DTO;
using Evvovik.Registration;

namespace Evvovik.Hosting.Controllers
{
    /// <summary>
    /// No Authorize attribute here, unlike the migration endpoints.
    /// </summary>
    [Route("api/v2/[controller]")]
    public class ServerController : Controller
    {
        private readonly ServiceRegistrationClientMediator _mediator;

        public ServerController(ServiceRegistrationClientMediator mediator)
        {
            _mediator = mediator;
        }

        #region API - IsService

        /// <summary>
        /// Gets whether a service has been locally registered - it does not check whether a service is currently running.
        /// Useful for validation after a registration has happened.
        /// </summary>
        [HttpGet("IsService")]
        public IActionResult IsService(string serviceName, string fingerprint)
        {
            return Json(HasService(serviceName, fingerprint));
        }

        /// <summary>
        /// Both name and fingerprint must match exactly, case-sensitive; null arguments match only
        /// entries whose fields are null.
        /// </summary>
        private bool HasService(string serviceName, string fingerprint)
        {
            foreach (ServiceRegistrationInfo serviceRegistrationInfo in _mediator.Services)
            {
                if (serviceRegistrationInfo.ServiceName == serviceName && serviceRegistrationInfo.HardwareFingerprint == fingerprint)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion API - IsService
    }
}
