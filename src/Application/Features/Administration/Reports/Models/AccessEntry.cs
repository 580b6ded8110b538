using Welvevex.Matchreporting.Core.Enums;

namespace Welvevex.Matchreporting.Application.Features.Administration.Reports.Models;

/// <summary>
/// One access entry of a report: a level given to one person (PersonId) or to everyone holding a
/// role in the report's match (Role). A user gets the highest level of the entries that fit.
/// </summary>
public class AccessEntry
{
    /// <summary>The person's number; the match data names that person "P" + number.</summary>
    public int? PersonId { get; set; }

    public MatchRole? Role { get; set; }

    public AccessPolicy Access { get; set; }

    public string? Description { get; set; }
}
