// Stand-in for the sign-in service's token check: the API accepts only access tokens the
// stand-in issued.
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;

namespace Welvevex.Matchreporting.Stubs.Server.Identity;

public class AccessTokenHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
    public const string SchemeName = "StandInAccessToken";
    private readonly SignInStandIn _signIn;

    public AccessTokenHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder, SignInStandIn signIn)
        : base(options, logger, encoder) => _signIn = signIn;

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        string header = Request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return Task.FromResult(AuthenticateResult.NoResult());
        StandInUser? user = _signIn.UserOfAccessToken(header["Bearer ".Length..].Trim());
        if (user is null) return Task.FromResult(AuthenticateResult.Fail("Unknown access token"));
        List<Claim> claims = new() { new("sub", user.Sub), new("name", user.Name) };
        claims.AddRange(user.Roles.Select(role => new Claim("role", role)));
        ClaimsPrincipal principal = new(new ClaimsIdentity(claims, SchemeName, "name", "role"));
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(principal, SchemeName)));
    }
}
