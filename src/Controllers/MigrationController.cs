using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using Evvovik.Security;

namespace Evvovik.Hosting.Controllers
{
    /// <summary>
    /// Provides an interface to control the running auto migration.
    /// Only one auto migration is performed at a time.
    /// </summary>
    [Route("api/v2/[controller]")]
    [Authorize]
    public class MigrationController : Controller
    {
        /// <summary>
        /// Lock state only persists across requests if MigrationLock is one shared instance.
        /// </summary>
        private readonly MigrationLock _migrationLock;

        public MigrationController(MigrationLock migrationLock)
        {
            if (migrationLock == null)
            {
                throw new ArgumentNullException(nameof(migrationLock));
            }

            _migrationLock = migrationLock;
        }

        /// <summary>
        /// Query whether there is an auto migration running at the moment.
        /// </summary>
        /// <returns>True means that there is an auto migration running and you need to reacquire it.</returns>
        [HttpGet("IsLocked")]
        [Produces(typeof(bool))]
        public IActionResult IsLocked() => Json(_migrationLock.IsLocked());

        /// <summary>
        /// Acquire auto migration lock - only successful when no other auto migration is running.
        /// </summary>
        /// <param name="byForce">Should the lock be acquired, if for example, the application has crashed or lost communication before it was able to perform the last release.</param>
        /// <returns>Request successful: GUID identifying the migration lock to be written and then migrated back, Request unsuccessful: Migration is already running. </returns>
        [HttpPost("AcquireLock")]
        [Produces(typeof(Guid))]
        public IActionResult AcquireLock([FromBody]bool byForce = false)
        {
            // User id and name are passed only to log who took the lock.
            if (!_migrationLock.TryAcquire(byForce, ClaimsPrincipalExtensions.GetUserId(User), ClaimsPrincipalExtensions.TryGetUserName(User), out Guid id))
            {
                // 409 means another migration holds the lock and force was not asked.
                return new StatusCodeResult(StatusCodes.Status409Conflict);
            }

            // The caller must keep this id; it is the only way to release the lock.
            return Json(id);
        }

        /// <summary>
        /// Releases auto migration lock - only successful when the lock exists.
        /// </summary>
        /// <param name="id">The migration id.</param> 
        /// <returns>Request successful: null, Request unsuccessful: Migration has already been released.</returns>
        [HttpPost("ReleaseLock")]
        public IActionResult ReleaseLock([FromBody]Guid id)
        {
            if (!_migrationLock.Release(id))
            {
                // 409 when the id is not the current one, either already released or replaced by a
                // forced acquire.
                return new StatusCodeResult(StatusCodes.Status409Conflict);
            }

            return Ok();
        }
    }
}
