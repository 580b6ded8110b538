using MudBlazor;

namespace Welvevex.Matchreporting.Client.Extensions.Query;

public static class TableStateExtensions
{
    /// <summary>One "Label Direction" string, for example "Name Ascending"; empty when unsorted.</summary>
    public static string[] GetOrderBy(this TableState state)
        => state.SortDirection != SortDirection.None && !string.IsNullOrEmpty(state.SortLabel)
            ? new[] { $"{state.SortLabel} {state.SortDirection}" }
            : Array.Empty<string>();
}
