/*
 * Handles authentication for the fallback scheme and always fails, so a challenge through it
 * yields the base handler's default 401 response.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Text.Encodings.Web;
using System.Threading.Tasks;

namespace Evvovik.Hosting.Security
{
    public class UnauthorizedHandler : AuthenticationHandler<UnauthorizedOptions>
    {
        public UnauthorizedHandler(IOptionsMonitor<UnauthorizedOptions> options, ILoggerFactory loggerFactory, UrlEncoder encoder)
            : base(options, loggerFactory, encoder)
        {
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync() =>
            Task.FromResult(AuthenticateResult.Fail("No auth token found."));
    }
}
