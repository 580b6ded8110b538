/*
 * Reads single claim values from a ClaimsPrincipal by fixed claim types (email, given_name,
 * family_name, name, sub); each getter returns the first matching claim's value, or null when the
 * principal has no such claim.
 */
using System.Security.Claims;

namespace Welvevex.Matchreporting.Client.Extensions;

public static class ClaimsPrincipalExtensions
{
    public static string GetEmail(this ClaimsPrincipal claimsPrincipal) => claimsPrincipal.FindFirstValue("email");

    public static string GetFirstName(this ClaimsPrincipal claimsPrincipal) => claimsPrincipal.FindFirstValue("given_name");

    public static string GetLastName(this ClaimsPrincipal claimsPrincipal) => claimsPrincipal.FindFirstValue("family_name");

    public static string GetName(this ClaimsPrincipal claimsPrincipal) => claimsPrincipal.FindFirstValue("name");

    public static string GetUserId(this ClaimsPrincipal claimsPrincipal) => claimsPrincipal.FindFirstValue("sub");
}
