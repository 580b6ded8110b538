namespace Welvevex.Matchreporting.Core.Enums;

/// <summary>A reviewer's rating of a team: "+", "~", "-" and "-(+A)".</summary>
public enum RatingScore
{
    Positive,
    Neutral,
    Negative,
    NegativeAdditional
}
