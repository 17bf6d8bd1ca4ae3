using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using System.Threading.Tasks;

namespace Evvovik.Hosting.Security
{
    /// <summary>
    /// Registers the fallback scheme as the default challenge, so unauthenticated requests get a
    /// challenge response from <see cref="UnauthorizedHandler" />.
    /// </summary>
    public class UnauthorizedMiddleware
    {
        public const string SchemeName = "Unauthorized";

        private readonly RequestDelegate _next;

        public UnauthorizedMiddleware(RequestDelegate next,
                                          IAuthenticationSchemeProvider schemes,
                                          IOptions<AuthenticationOptions> options)
        {
            _next = next;
            schemes.AddScheme(new AuthenticationScheme(SchemeName, null, typeof(UnauthorizedHandler)));
            options.Value.DefaultChallengeScheme = SchemeName;
        }

        public Task Invoke(HttpContext context) => _next(context);
    }
}
