// Replacement of IdentityModel.AspNetCore.ScopeValidation, which no registry here serves: the
// options of the scope check.
using System.Collections.Generic;

namespace IdentityModel.AspNetCore.ScopeValidation
{
    /// <summary>
    /// The scopes that a token must have one of, and the authentication scheme that reads the token.
    /// </summary>
    public class ScopeValidationOptions
    {
        public IEnumerable<string> AllowedScopes { get; set; }

        public string AuthenticationScheme { get; set; }
    }
}
