/*
 * Options type for the fallback scheme; it adds nothing to the base options.
 */
using Microsoft.AspNetCore.Authentication;

namespace Evvovik.Hosting.Security
{
    public class UnauthorizedOptions : AuthenticationSchemeOptions
    {
    }
}
