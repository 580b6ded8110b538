namespace Welvevex.Matchreporting.Shared.Requests.Identity;

/// <summary>
/// What the signed-in user may do with one report: IsAdmin for an administrator, CanEdit from
/// AccessPolicy.Write up, CanReview from AccessPolicy.Full up.
/// </summary>
public class ReportAccessPermissions
{
    public Guid ReportId { get; set; }

    public bool IsAdmin { get; set; }

    public bool CanEdit { get; set; }

    public bool CanReview { get; set; }
}
