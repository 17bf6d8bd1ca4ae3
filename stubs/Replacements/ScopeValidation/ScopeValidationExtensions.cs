// Replacement of IdentityModel.AspNetCore.ScopeValidation, which no registry here serves: the
// middleware of the scope check, written from its caller.
using System;
using System.Linq;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace IdentityModel.AspNetCore.ScopeValidation
{
    public static class ScopeValidationExtensions
    {
        /// <summary>
        /// Refuses with 403 an authenticated request whose token has none of the allowed "scope"
        /// claims (each claim may hold several scopes, separated by spaces); an unauthenticated
        /// request passes on.
        /// </summary>
        public static IApplicationBuilder AllowScopes(this IApplicationBuilder app, ScopeValidationOptions options) =>
            app.Use(async (context, next) =>
            {
                var result = await context.AuthenticateAsync(options.AuthenticationScheme);

                if (result.Succeeded && !result.Principal.FindAll("scope")
                        .SelectMany(claim => claim.Value.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                        .Intersect(options.AllowedScopes)
                        .Any())
                {
                    context.Response.StatusCode = StatusCodes.Status403Forbidden;
                    return;
                }

                await next();
            });
    }
}
