namespace Welvevex.Matchreporting.Core.Enums;

/// <summary>
/// A user's part in a match: the home or away team's club, or the match's referee.
/// </summary>
public enum MatchRole
{
    Home,
    Away,
    Referee
}
