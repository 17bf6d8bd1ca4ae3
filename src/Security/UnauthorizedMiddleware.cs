using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Text.Encodings.Web;

namespace Evvovik.Hosting.Security
{
    /// <summary>
    /// Ignores the injected options and always uses automatic challenge so unauthenticated requests
    /// get a challenge response.
    /// </summary>
    public class UnauthorizedMiddleware : AuthenticationMiddleware<UnauthorizedOptions>
    {
        public UnauthorizedMiddleware(RequestDelegate next,
                                          IOptions<UnauthorizedOptions> options,
                                          ILoggerFactory loggerFactory,
                                          UrlEncoder encoder)
            : base(next, new OptionsWrapper<UnauthorizedOptions>(new UnauthorizedOptions
            {
                AutomaticChallenge = true,
            }), loggerFactory, encoder)
        {
        }

        protected override AuthenticationHandler<UnauthorizedOptions> CreateHandler() => new UnauthorizedHandler();
    }
}
