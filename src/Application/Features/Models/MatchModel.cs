using Welvevex.Matchreporting.Core.Enums;

namespace Welvevex.Matchreporting.Application.Features.Models;

/// <summary>One match of the match-data feed.</summary>
public class MatchModel
{
    public int MatchId { get; set; }
    public string TournamentId { get; set; } = "";
    /// <summary>The round of the tournament.</summary>
    public int Matchday { get; set; }
    /// <summary>The match's number within its tournament.</summary>
    public int Number { get; set; }
    public MatchStatus Status { get; set; }
    public DateTime? DateUTC { get; set; }
    public TeamModel HomeTeam { get; set; } = new();
    public TeamModel AwayTeam { get; set; } = new();
    public StadiumModel? Stadium { get; set; }
    /// <summary>Always set; a match not played yet has a result without goals.</summary>
    public ResultModel Result { get; set; } = new();

    /// <summary>"HOM - AWA", for titles.</summary>
    public string ToAbbrString() => $"{HomeTeam?.NameAbbr} - {AwayTeam?.NameAbbr}";

    /// <summary>"Home FC - Away SC".</summary>
    public string ToSimpleString() => $"{HomeTeam?.Name} - {AwayTeam?.Name}";

    /// <summary>"Matchday 3 (#7), 2026-08-29 15:30: Home FC - Away SC 2:1", the date in local time.</summary>
    public string ToDetailedString()
        => $"Matchday {Matchday} (#{Number}), {DateUTC?.ToLocalTime().ToString("yyyy-MM-dd HH:mm") ?? "-"}: {ToSimpleString()} {Result?.ToShortString() ?? "-:-"}";
}

public class TeamModel
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string NameAbbr { get; set; } = "";
}

public class StadiumModel
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string City { get; set; } = "";
}

/// <summary>The final score; both goals are null until the match has been played.</summary>
public class ResultModel
{
    public int? HomeGoals { get; set; }
    public int? AwayGoals { get; set; }

    /// <summary>"2:1", or "-:-" without a score.</summary>
    public string ToShortString()
        => HomeGoals.HasValue && AwayGoals.HasValue ? $"{HomeGoals}:{AwayGoals}" : "-:-";

    public override string ToString() => ToShortString();
}
