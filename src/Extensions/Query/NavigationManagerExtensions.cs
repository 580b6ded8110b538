using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;

namespace Welvevex.Matchreporting.Client.Extensions.Query;

public static class NavigationManagerExtensions
{
    /// <summary>The current address without its query and fragment, with the given non-null parameters as its query.</summary>
    public static string ClearQueryAddParams(this NavigationManager navigationManager, Dictionary<string, string?> parameters)
    {
        string address = navigationManager.Uri.Split('?', '#')[0];
        return QueryHelpers.AddQueryString(address, parameters.Where(p => p.Value is not null));
    }
}
