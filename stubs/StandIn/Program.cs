// Stand-in of two programs that cannot be had here: the authentication server (a sign-in service,
// a plain stand-in, not a rebuild) and the logging forwarder service. It issues RS256 tokens for
// any user name and password, and prints each log event it takes.
// Settings (arguments or environment): --urls (default http://127.0.0.1:5100), --apiKey (the key
// that the log events must carry), and Kestrel's certificate settings for https.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

var app = WebApplication.Create(args);
if (String.IsNullOrEmpty(app.Configuration["urls"]))
{
    app.Urls.Add("http://127.0.0.1:5100");
}

// The signing key is made at start, so tokens of an earlier run no longer pass.
var rsa = RSA.Create(2048);
var key = new RsaSecurityKey(rsa) { KeyId = Guid.NewGuid().ToString("N") };
string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}/";

app.MapGet("/.well-known/openid-configuration", (HttpRequest request) => Results.Json(new Dictionary<string, string>
{
    ["issuer"] = BaseUrl(request),
    ["jwks_uri"] = BaseUrl(request) + ".well-known/jwks",
    ["token_endpoint"] = BaseUrl(request) + "connect/token",
}));

app.MapGet("/.well-known/jwks", () =>
{
    var jwk = JsonWebKeyConverter.ConvertFromRSASecurityKey(new RsaSecurityKey(rsa.ExportParameters(false)) { KeyId = key.KeyId });
    return Results.Json(new { keys = new[] { new { kty = jwk.Kty, use = "sig", alg = "RS256", kid = jwk.Kid, n = jwk.N, e = jwk.E } } });
});

// Password grant: any user name and password pass; the user id is the same for the same user name.
app.MapPost("/connect/token", (HttpRequest request) =>
{
    var form = request.Form;
    if (form["grant_type"] != "password" || String.IsNullOrEmpty(form["username"]))
    {
        return Results.BadRequest(new { error = "invalid_grant" });
    }

    var userId = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(form["username"].ToString())));
    var token = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
    {
        Issuer = BaseUrl(request),
        Claims = new Dictionary<string, object>
        {
            ["sub"] = userId.ToString(),
            ["name"] = form["username"].ToString(),
            ["scope"] = form["scope"].ToString(),
        },
        Expires = DateTime.UtcNow.AddHours(1),
        SigningCredentials = new SigningCredentials(key, SecurityAlgorithms.RsaSha256),
    });

    return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = 3600 });
});

// Logging forwarder: takes the log events that carry the api key.
app.MapPost("/api/logs", async (HttpRequest request) =>
{
    if (request.Headers["ApiKey"] != app.Configuration["apiKey"])
    {
        return Results.Unauthorized();
    }

    using (var reader = new StreamReader(request.Body))
    {
        Console.WriteLine("LOG EVENT " + await reader.ReadToEndAsync());
    }

    return Results.Ok();
});

app.Run();
