namespace Welvevex.Matchreporting.Core.Enums;

/// <summary>The function of an official in a match.</summary>
public enum PersonnelFunction
{
    Referee,
    AssistantReferee,
    FourthOfficial,
    RefereeObserver,
    MatchCommissioner
}
