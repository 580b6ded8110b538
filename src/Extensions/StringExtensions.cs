namespace Welvevex.Matchreporting.Client.Extensions;

public static class StringExtensions
{
    /// <summary>
    /// The text cut to maxLength characters, the suffix included, when it is longer; null stays
    /// null.
    /// </summary>
    public static string Truncate(this string? text, int maxLength, string suffix = "")
        => text is null || text.Length <= maxLength
            ? text!
            : text[..Math.Max(0, maxLength - suffix.Length)] + suffix;
}
