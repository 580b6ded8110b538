using MudBlazor;

namespace Welvevex.Matchreporting.Tests.Helpers;

/// <summary>Steps through the dialogs a MudDialogProvider shows.</summary>
public static class DialogSteps
{
    public static readonly TimeSpan Slow = TimeSpan.FromSeconds(20);

    /// <summary>Clicks the last button with the text, waiting until there is one.</summary>
    public static void Click(this IRenderedComponent<MudDialogProvider> dialogs, string text)
        => dialogs.WaitForAssertion(() => dialogs.FindAll("button").Last(b => b.TextContent.Contains(text)).Click(), Slow);

    /// <summary>Searches in the topmost dialog and clicks the first row with the text.</summary>
    public static void PickRow(this IRenderedComponent<MudDialogProvider> dialogs, string search, string rowText)
    {
        dialogs.WaitForAssertion(() => dialogs.FindAll(".mud-dialog").Last().QuerySelector("input")!.Input(search), Slow);
        dialogs.WaitForAssertion(() => dialogs.FindAll("tbody tr").First(row => row.TextContent.Contains(rowText)).Click(), Slow);
    }

    /// <summary>In the SnapshotPicker: the template by its title, then its snapshot with the title.</summary>
    public static void PickSnapshot(this IRenderedComponent<MudDialogProvider> dialogs, string templateTitle, string snapshotTitle)
    {
        dialogs.PickRow(templateTitle, templateTitle);
        // The snapshots are a table nested in the template's row: the innermost row is the last.
        dialogs.WaitForAssertion(() => dialogs.FindAll("tbody tr").Last(row => row.TextContent.Contains(snapshotTitle)).Click(), Slow);
        dialogs.Click("Select");
    }
}
