namespace Welvevex.Matchreporting.Client.Models.Enums;

/// <summary>The runtime type of a predicate's value, as the predicate editor offers it.</summary>
public enum ObjectValueType
{
    Text,
    /// <summary>The same value as Text: a string.</summary>
    String = Text,
    Integer,
    Decimal,
    Time,
    Date,
    Bool,
    List
}
