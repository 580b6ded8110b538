using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Models;
using Welvevex.Matchreporting.Client.Shared.Dialogs.Pickers;

namespace Welvevex.Matchreporting.Client.Extensions;

public static partial class DialogServiceExtensions
{
    /// <summary>
    /// Opens the MatchPicker, limited to one tournament when given; the chosen match, or null
    /// when cancelled.
    /// </summary>
    public static async Task<MatchModel?> InvokeMatchPickerModal(this IDialogService dialogService, string? tournamentId = null)
    {
        DialogParameters parameters = new();
        if (tournamentId is not null)
        {
            parameters.Add(nameof(MatchPicker.TournamentId), tournamentId);
        }
        IDialogReference dialog = dialogService.Show<MatchPicker>("", parameters,
            new DialogOptions { MaxWidth = MaxWidth.Large, FullWidth = true });
        return await dialog.Result is { Canceled: false, Data: MatchModel match } ? match : null;
    }

    /// <summary>
    /// Opens the TimeOffsetPicker with a preview from the base date (now when null); the signed
    /// offset, or null when cancelled.
    /// </summary>
    public static async Task<TimeSpan?> InvokeOffsetPickerModal(this IDialogService dialogService, DateTime? basePreviewDate,
        bool allowNegativeOffset = false, DialogOptions? options = null)
    {
        DialogParameters parameters = new()
        {
            { nameof(TimeOffsetPicker.BasePreviewDate), basePreviewDate ?? DateTime.UtcNow },
            { nameof(TimeOffsetPicker.AllowNegativeOffset), allowNegativeOffset }
        };
        IDialogReference dialog = dialogService.Show<TimeOffsetPicker>("", parameters,
            options ?? new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true });
        return await dialog.Result is { Canceled: false, Data: TimeSpan offset } ? offset : null;
    }
}
