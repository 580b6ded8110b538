// Stand-in for the sign-in service: a user it can sign in, as listed in appsettings.json.
namespace Welvevex.Matchreporting.Stubs.Server.Identity;

public class StandInUser
{
    public string Sub { get; set; } = "";
    public string GivenName { get; set; } = "";
    public string FamilyName { get; set; } = "";
    public string Name => $"{GivenName} {FamilyName}";
    public string Email { get; set; } = "";
    /// <summary>The person in the match data (a referee, say), if any.</summary>
    public string? PersonId { get; set; }
    /// <summary>The team in the match data this user's club plays as, if any.</summary>
    public string? TeamId { get; set; }
    public List<string> Roles { get; set; } = new();

    public bool IsAdmin => Roles.Contains(SignInStandIn.AdminRole);
}
