namespace Welvevex.Matchreporting.Core.Enums;

/// <summary>The state of a match in the match-data feed.</summary>
public enum MatchStatus
{
    /// <summary>In the fixture list; date not yet confirmed.</summary>
    Listed,
    /// <summary>Date and kick-off confirmed.</summary>
    Scheduled,
    Played,
    Postponed,
    Canceled
}
