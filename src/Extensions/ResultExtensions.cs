using MudBlazor;
using Welvevex.Matchreporting.Application.Wrapper;

namespace Welvevex.Matchreporting.Client.Extensions;

public static class ResultExtensions
{
    /// <summary>
    /// Shows the result's messages in the snackbar, as errors when it failed, and returns whether
    /// it succeeded.
    /// </summary>
    public static bool PublishResult(this ISnackbar snackbar, IResult result)
    {
        foreach (string message in result.Messages ?? new List<string>())
        {
            snackbar.Add(message, result.Succeeded ? Severity.Success : Severity.Error);
        }
        return result.Succeeded;
    }
}
