// Stand-in for the sign-in service: a plain OpenID Connect code flow with PKCE (discovery,
// a page to pick one of the configured users, token, userinfo, end of session). It is not a real
// identity provider: no password, and the id token is not signed.
using System.Net;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.WebUtilities;

namespace Welvevex.Matchreporting.Stubs.Server.Identity;

public static class SignInEndpoints
{
    private const string SessionCookie = "standin_session";

    public static void MapSignIn(this IEndpointRouteBuilder app)
    {
        app.MapGet("/.well-known/openid-configuration", (HttpRequest request) =>
        {
            string issuer = Issuer(request);
            return Results.Json(new Dictionary<string, object>
            {
                ["issuer"] = issuer,
                ["authorization_endpoint"] = issuer + "connect/authorize",
                ["token_endpoint"] = issuer + "connect/token",
                ["userinfo_endpoint"] = issuer + "connect/userinfo",
                ["end_session_endpoint"] = issuer + "connect/endsession",
                ["response_types_supported"] = new[] { "code" },
                ["subject_types_supported"] = new[] { "public" },
                ["id_token_signing_alg_values_supported"] = new[] { "none" },
                ["code_challenge_methods_supported"] = new[] { "S256" },
                ["scopes_supported"] = new[] { "openid", "profile", "email" }
            });
        });

        // Lists the users to pick from; with prompt=none it answers at once from the session.
        app.MapGet("/connect/authorize", (HttpRequest request, SignInStandIn signIn) =>
        {
            if (request.Query["prompt"] == "none")
            {
                StandInUser? user = signIn.FindUser(request.Cookies[SessionCookie]);
                return user is null ? Redirect(request, new() { ["error"] = "login_required" }) : IssueCode(request, signIn, user);
            }
            StringBuilder page = new("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><link rel=\"icon\" href=\"data:,\"><title>Sign in</title></head>"
                + "<body style=\"font-family:sans-serif;margin:2rem\"><h1>Sign in (stand-in)</h1><p>Pick a user:</p><ul>");
            foreach (StandInUser user in signIn.Users)
            {
                string link = QueryHelpers.AddQueryString("/connect/authorize/select" + request.QueryString, "sub", user.Sub);
                page.Append($"<li><a href=\"{WebUtility.HtmlEncode(link)}\">{WebUtility.HtmlEncode(user.Name)}</a> "
                    + $"({WebUtility.HtmlEncode(string.Join(", ", user.Roles))})</li>");
            }
            return Results.Content(page.Append("</ul></body></html>").ToString(), "text/html");
        });

        app.MapGet("/connect/authorize/select", (HttpRequest request, HttpResponse response, SignInStandIn signIn) =>
        {
            StandInUser? user = signIn.FindUser(request.Query["sub"]);
            if (user is null) return Results.BadRequest("Unknown user");
            response.Cookies.Append(SessionCookie, user.Sub, new CookieOptions { HttpOnly = true, SameSite = SameSiteMode.Lax });
            return IssueCode(request, signIn, user);
        });

        app.MapPost("/connect/token", async (HttpRequest request, SignInStandIn signIn) =>
        {
            IFormCollection form = await request.ReadFormAsync();
            if (form["grant_type"] != "authorization_code") return Results.BadRequest(new { error = "unsupported_grant_type" });
            SignInStandIn.PendingCode? pending = signIn.RedeemCode(form["code"].ToString(), form["redirect_uri"].ToString(), form["code_verifier"].ToString());
            StandInUser? user = signIn.FindUser(pending?.Sub);
            if (pending is null || user is null) return Results.BadRequest(new { error = "invalid_grant" });
            Dictionary<string, object> claims = SignInStandIn.Claims(user);
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            claims["iss"] = Issuer(request);
            claims["aud"] = pending.ClientId;
            claims["iat"] = now;
            claims["exp"] = now + 3600;
            if (pending.Nonce is not null) claims["nonce"] = pending.Nonce;
            return Results.Json(new Dictionary<string, object>
            {
                ["access_token"] = signIn.IssueAccessToken(user),
                ["token_type"] = "Bearer",
                ["expires_in"] = 3600,
                ["scope"] = "openid profile email",
                ["id_token"] = UnsignedJwt(claims)
            });
        });

        app.MapGet("/connect/userinfo", (HttpContext context, SignInStandIn signIn) =>
        {
            StandInUser? user = signIn.FindUser(context.User.FindFirst("sub")?.Value);
            return user is null ? Results.Unauthorized() : Results.Json(SignInStandIn.Claims(user));
        }).RequireAuthorization();

        app.MapGet("/connect/endsession", (HttpRequest request, HttpResponse response) =>
        {
            response.Cookies.Delete(SessionCookie);
            string target = request.Query["post_logout_redirect_uri"].ToString();
            if (string.IsNullOrEmpty(target)) return Results.Redirect("/");
            string? state = request.Query["state"];
            return Results.Redirect(state is null ? target : QueryHelpers.AddQueryString(target, "state", state));
        });
    }

    private static string Issuer(HttpRequest request) => $"{request.Scheme}://{request.Host}{request.PathBase}/";

    private static IResult IssueCode(HttpRequest request, SignInStandIn signIn, StandInUser user)
    {
        string code = signIn.IssueCode(new SignInStandIn.PendingCode(user.Sub, request.Query["client_id"].ToString(),
            request.Query["redirect_uri"].ToString(), request.Query["code_challenge"].ToString(), request.Query["nonce"]));
        return Redirect(request, new() { ["code"] = code });
    }

    /// <summary>Back to the client's redirect URI with the given parameters and the state.</summary>
    private static IResult Redirect(HttpRequest request, Dictionary<string, string?> parameters)
    {
        if (request.Query.ContainsKey("state")) parameters["state"] = request.Query["state"];
        return Results.Redirect(QueryHelpers.AddQueryString(request.Query["redirect_uri"].ToString(), parameters));
    }

    private static string UnsignedJwt(Dictionary<string, object> claims)
    {
        string header = SignInStandIn.Base64Url(JsonSerializer.SerializeToUtf8Bytes(new { alg = "none", typ = "JWT" }));
        return $"{header}.{SignInStandIn.Base64Url(JsonSerializer.SerializeToUtf8Bytes(claims))}.";
    }
}
