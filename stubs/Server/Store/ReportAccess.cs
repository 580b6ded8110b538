// Stand-in for the backend: who may see and do what with a report.
// - Level: an administrator has Admin. Otherwise the highest level of the report's access entries
//   that fit the user: a person entry for the user's PersonId, a role entry for a MatchRole the
//   user holds in the report's match (Home/Away when the user's TeamId plays there, Referee when
//   the user's PersonId is the match's referee). No entry fits: None.
// - Permissions: IsAdmin for an administrator, CanEdit from Write up, CanReview from Full up.
// - Listing: administrators see every report; others a report whose level reaches Read, from
//   PublishDaysBeforeDueDate days before its due date on.
// Read the report and the store under StubStore.Sync.
using Welvevex.Matchreporting.Core.Enums;
using Welvevex.Matchreporting.Shared.Requests.Identity;
using Welvevex.Matchreporting.Stubs.Server.Identity;

namespace Welvevex.Matchreporting.Stubs.Server.Store;

public static class ReportAccess
{
    public static AccessPolicy Level(StubStore store, ReportEntity report, StandInUser user)
    {
        if (user.IsAdmin)
        {
            return AccessPolicy.Admin;
        }
        List<MatchRole> roles = Roles(store.FindMatch(report.MatchId), user);
        return report.AccessList
            .Where(entry => entry.PersonId.HasValue
                ? IsPerson(entry.PersonId.Value, user.PersonId)
                : entry.Role.HasValue && roles.Contains(entry.Role.Value))
            .Select(entry => entry.Access)
            .DefaultIfEmpty(AccessPolicy.None)
            .Max();
    }

    public static ReportAccessPermissions Permissions(StubStore store, ReportEntity report, StandInUser user)
    {
        AccessPolicy level = Level(store, report, user);
        return new ReportAccessPermissions
        {
            ReportId = report.ReportId,
            IsAdmin = user.IsAdmin,
            CanEdit = level >= AccessPolicy.Write,
            CanReview = level >= AccessPolicy.Full
        };
    }

    /// <summary>True when the report is listed for the user at nowUtc.</summary>
    public static bool IsListed(StubStore store, ReportEntity report, StandInUser user, DateTime nowUtc)
        => user.IsAdmin
           || (Level(store, report, user) >= AccessPolicy.Read
               && nowUtc >= report.DueDateUTC.AddDays(-report.Options.PublishDaysBeforeDueDate));

    /// <summary>The user's roles in the match: Home, Away (by TeamId), Referee (by PersonId).</summary>
    public static List<MatchRole> Roles(MatchdataMatch? match, StandInUser user)
    {
        List<MatchRole> roles = new();
        if (match is null)
        {
            return roles;
        }
        if (!string.IsNullOrEmpty(user.TeamId) && match.Match.HomeTeam.Id == user.TeamId)
        {
            roles.Add(MatchRole.Home);
        }
        if (!string.IsNullOrEmpty(user.TeamId) && match.Match.AwayTeam.Id == user.TeamId)
        {
            roles.Add(MatchRole.Away);
        }
        if (!string.IsNullOrEmpty(user.PersonId)
            && match.Personnel.Any(p => p.Function == PersonnelFunction.Referee && p.PersonId == user.PersonId))
        {
            roles.Add(MatchRole.Referee);
        }
        return roles;
    }

    /// <summary>Access entries number persons; the match data names them "P" + that number.</summary>
    private static bool IsPerson(int entryPersonId, string? userPersonId)
        => string.Equals(userPersonId, $"P{entryPersonId}", StringComparison.OrdinalIgnoreCase);
}
