using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Welvevex.Matchreporting.Client.Extensions;

public static partial class DialogServiceExtensions
{
    /// <summary>Opens a dialog of type TDialog and completes when it closes, whatever its result.</summary>
    public static async Task InvokeModal<TDialog>(this IDialogService dialogService, string title, DialogParameters parameters, DialogOptions? options = null)
        where TDialog : IComponent
    {
        IDialogReference dialog = await dialogService.ShowAsync<TDialog>(title, parameters, options ?? new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true, BackdropClick = false });
        await dialog.Result;
    }
}
