using System;
using System.Security.Claims;

namespace Evvovik.Security
{
    /// <summary>
    /// Reads the user of a token from its claims.
    /// </summary>
    public static class ClaimsPrincipalExtensions
    {
        /// <summary>
        /// Gets the user id of the "sub" claim; <see cref="Guid.Empty" /> when it is missing or no Guid.
        /// </summary>
        public static Guid GetUserId(this ClaimsPrincipal principal) =>
            Guid.TryParse(principal?.FindFirst("sub")?.Value, out var userId) ? userId : Guid.Empty;

        /// <summary>
        /// Gets the user name of the "name" claim, or null.
        /// </summary>
        public static string TryGetUserName(this ClaimsPrincipal principal) => principal?.FindFirst("name")?.Value;
    }
}
