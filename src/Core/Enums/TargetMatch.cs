namespace Welvevex.Matchreporting.Core.Enums;

/// <summary>Whose earlier matches a question's previous answers come from.</summary>
public enum TargetMatch
{
    Home,
    Away
}
