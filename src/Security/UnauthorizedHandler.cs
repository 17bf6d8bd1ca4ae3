using Microsoft.AspNetCore.Authentication;
using System.Threading.Tasks;

namespace Evvovik.Hosting.Security
{
    /// <summary>
    /// Fallback handler that always fails authentication, leaving a challenge as the only outcome.
    /// </summary>
    public class UnauthorizedHandler : AuthenticationHandler<UnauthorizedOptions>
    {
        protected override Task<AuthenticateResult> HandleAuthenticateAsync() =>
            Task.FromResult(AuthenticateResult.Fail("No auth token found."));
    }
}
