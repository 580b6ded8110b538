using Welvevex.Matchreporting.Application.Features.Administration.Reports.Models;

namespace Welvevex.Matchreporting.Application.Features.Administration.Automations.Models;

/// <summary>
/// A tournament of the match data. A record: two items with the same values are equal, so a
/// lookup item counts as linked when the automation's list holds one like it.
/// </summary>
public record TournamentResponseItem
{
    public string TournamentId { get; set; } = "";

    public string Name { get; set; } = "";

    public string Season { get; set; } = "";

    public string LeagueId { get; set; } = "";

    /// <summary>The league's name.</summary>
    public string League { get; set; } = "";

    /// <summary>"Regionalliga West 2025/26 (Regionalliga West)": the name and the league.</summary>
    public override string ToString() => $"{Name} ({League})";
}

/// <summary>A data share every report of a run gets (the report's DataShareModel).</summary>
public class DataShareResponseItem : DataShareModel
{
}

/// <summary>An access entry every report of a run gets (the report's AccessEntry).</summary>
public class AccessResponseItem : AccessEntry
{
}
