/*
 * Wires JWT bearer authentication into the pipeline at run time. It builds the options, seeds them
 * into the named options cache, registers the scheme and makes it the default for authenticate. It
 * then adds authentication, scope checking and the middleware that sets the fallback challenge.
 * The order matters, because each middleware needs the scheme to be in place before it runs.
 */
using IdentityModel.AspNetCore.ScopeValidation;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;

namespace Evvovik.Hosting.Security
{
    public static class BearerTokenAuthenticationExtension
    {
        /// <summary>
        /// Injects Bearer Token JWT authentication for Evvovik and checks whether the token contains
        /// the Evvovik scope.
        /// </summary>
        /// <param name="app">The app.</param>
        /// <param name="requireHttps">Set to true if the authentication scheme should use https.</param>
        public static IApplicationBuilder UseEvvovikAuthentication(this IApplicationBuilder app, bool? requireHttps)
        {
            var logger = app.ApplicationServices.GetRequiredService<ILogger>();

            try
            {
                // Empties the global inbound claim map so claim types keep their token names,
                // which is what the name and role claim types below expect.
                JwtSecurityTokenHandler.DefaultInboundClaimTypeMap = new Dictionary<string, string>();

                var jwtOptions = GetJwtOptions(app.ApplicationServices.GetRequiredService<IDocumentRetriever>(),
                                               requireHttps);

                // TryAdd leaves any options already cached under this scheme name in place, so
                // these apply only if none exist yet.
                app.ApplicationServices.GetRequiredService<IOptionsMonitorCache<JwtBearerOptions>>().TryAdd(JwtBearerDefaults.AuthenticationScheme, jwtOptions);
                app.ApplicationServices.GetRequiredService<IAuthenticationSchemeProvider>().AddScheme(new AuthenticationScheme(JwtBearerDefaults.AuthenticationScheme, null, typeof(JwtBearerHandler)));
                app.ApplicationServices.GetRequiredService<IOptions<AuthenticationOptions>>().Value.DefaultAuthenticateScheme = JwtBearerDefaults.AuthenticationScheme;
                app.UseAuthentication();

                // Runs after authentication and requires the token to carry the single listed
                // scope.
                app.AllowScopes(new ScopeValidationOptions
                {
                    AllowedScopes = new List<string>
                    {
                        "sironaconfiguration"
                    },
                    AuthenticationScheme = JwtBearerDefaults.AuthenticationScheme
                });

                // Its constructor adds the fallback scheme and makes it the default challenge, so
                // unauthenticated requests are answered by UnauthorizedHandler.
                app.UseMiddleware<UnauthorizedMiddleware>();

                return app;
            }
            catch (Exception ex)
            {
                // Logs the failure, then rethrows it unchanged to the caller.
                logger.LogError(default, ex, "Error during configuration of bearer token auth");
                throw;
            }
        }

        private static JwtBearerOptions GetJwtOptions(IDocumentRetriever docRetriever, bool? requireHttps)
        {
            // Signing keys come from OpenID metadata fetched through the given retriever at a
            // placeholder address, and are fetched again when a token's key is unknown; the
            // audience is never validated.
            var jwtOptions = new JwtBearerOptions
            {
                RefreshOnIssuerKeyNotFound = true,
                ConfigurationManager = new ConfigurationManager<OpenIdConnectConfiguration>(EvvovikHttpDocumentRetriever.MetadataUriPlaceholder,
                                                                                            new OpenIdConnectConfigurationRetriever(),
                                                                                            docRetriever),
                RequireHttpsMetadata = false,
                MapInboundClaims = false,
                TokenValidationParameters =
                {
                    ValidateAudience = false,
                    NameClaimType = "name",
                    RoleClaimType = "role",
                }
            };

            // Null keeps HTTPS metadata off; true or false overrides it.
            if (requireHttps.HasValue)
            {
                jwtOptions.RequireHttpsMetadata = requireHttps.Value;
            }

            return jwtOptions;
        }
    }
}
