using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication.Internal;

namespace Welvevex.Matchreporting.Client.Infrastructure.Auth;

/// <summary>
/// Turns a claim that the sign-in service sends as a JSON array (such as role) into one claim a
/// value, so that role checks see each role.
/// </summary>
public class ArrayClaimsPrincipalFactory : AccountClaimsPrincipalFactory<RemoteUserAccount>
{
    public ArrayClaimsPrincipalFactory(IAccessTokenProviderAccessor accessor) : base(accessor)
    {
    }

    public override async ValueTask<ClaimsPrincipal> CreateUserAsync(RemoteUserAccount account, RemoteAuthenticationUserOptions options)
    {
        ClaimsPrincipal user = await base.CreateUserAsync(account, options);
        if (user.Identity is not ClaimsIdentity identity || !identity.IsAuthenticated) return user;
        foreach ((string name, object value) in account.AdditionalProperties)
        {
            if (value is not JsonElement { ValueKind: JsonValueKind.Array } array) continue;
            foreach (Claim claim in identity.FindAll(name).ToList()) identity.RemoveClaim(claim);
            foreach (JsonElement item in array.EnumerateArray()) identity.AddClaim(new Claim(name, item.ToString()));
        }
        return user;
    }
}
