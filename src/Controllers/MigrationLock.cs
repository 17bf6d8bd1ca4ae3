/*
 * Keeps at most one migration lock id, guarded by a private monitor so acquire and release cannot
 * interleave; the controller hands the new id to the caller, who must send it back to release the
 * lock.
 */
using Microsoft.Extensions.Logging;
using System;

namespace Evvovik.Hosting.Controllers
{
    public class MigrationLock
    {
        private readonly ILogger _logger;
        private readonly object _lock;
        private Guid? _id;

        public MigrationLock(ILogger logger)
        {
            _logger = logger;
            _lock = new object();
        }

        public bool IsLocked() => _id.HasValue;

        public bool TryAcquire(bool byForce, Guid userId, string userName, out Guid id)
        {
            lock (_lock)
            {
                if (_id.HasValue && !byForce)
                {
                    id = Guid.Empty;
                    return false;
                }

                // A fresh id every time, so a forced take makes the old holder's id stale and its
                // later Release returns false.
                _id = id = Guid.NewGuid();

                if (byForce)
                {
                    _logger.LogWarning("User took migration lock by force. Id: {Id}, User Id: {UserId}, UserName: {UserName}.",
                                       _id,
                                       userId,
                                       userName);
                }
                else
                {
                    _logger.LogWarning("User took migration lock. Id: {Id}, User Id: {UserId}, UserName: {UserName}.",
                                       _id,
                                       userId,
                                       userName);
                }

                return true;
            }
        }

        public bool Release(Guid id)
        {
            lock (_lock)
            {
                // Also false when nothing is held, since a null _id never equals a Guid; releasing
                // Guid.Empty then fails.
                if (_id != id)
                {
                    return false;
                }

                _id = default(Guid?);
                return true;
            }
        }
    }
}
