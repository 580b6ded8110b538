/*
 * Renders a MudBlazor icon button with a tooltip that sends the user back, picking the target in a
 * fixed priority: an explicit OverwriteStateUrl, then the page history kept by PageHistoryManager,
 * then DefaultUrl. If none applies, the component renders nothing. The render method only chooses
 * the target, and RenderBackButton builds the tooltip and button markup around the chosen click
 * action.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using System;
using System.Net.Http;

namespace Welvevex.Matchreporting.Client.Shared.Common;

public class GoBackButton : ComponentBase
{
    private const string BackIcon = Icons.Material.Outlined.ArrowBack;

    [Parameter]
    public string? DefaultUrl { get; set; }
    
    [Parameter]
    public string? OverwriteStateUrl { get; set; }

    [Inject]
    private PageHistoryManager _pageHistoryManager { get; set; }

    [Inject]
    private IStringLocalizer<GoBackButton> _localizer { get; set; }

    [Inject]
    private PageHistoryManager _pageHistory { get; set; } = default!;

    [Inject]
    private IJSRuntime _jsRuntime { get; set; } = default!;

    [Inject]
    private Blazored.LocalStorage.ILocalStorageService _localStorage { get; set; } = default!;

    [Inject]
    private ClientPreferenceManager _clientPreferenceManager { get; set; } = default!;

    [Inject]
    private HttpClient _httpClient { get; set; } = default!;

    [Inject]
    private IDialogService _dialogService { get; set; } = default!;

    [Inject]
    private ISnackbar _snackBar { get; set; } = default!;

    [Inject]
    private IAuthorizationService _authorizationService { get; set; } = default!;

    [Inject]
    private NavigationManager _navigationManager { get; set; } = default!;

    [Inject]
    private IFileStorageManager _fileManager { get; set; } = default!;

    [Inject]
    private IMediator _mediator { get; set; } = default!;

    /// <summary>
    /// The early returns mean only one button is ever emitted. For example, with history available
    /// and DefaultUrl also set, the history branch wins and the DefaultUrl branch is never reached.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (OverwriteStateUrl != null)
        {
            // Uses NavigateTo with forceLoad false and replace false, so this is client-side
            // navigation that adds a new browser history entry.
            RenderBackButton(builder, 0, () => _navigationManager.NavigateTo(OverwriteStateUrl, false, false));
            return;
        }

        if (_pageHistoryManager.CanNavigateBack())
        {
            RenderBackButton(builder, 6, () => _pageHistoryManager.NavigateBack());
            return;
        }

        if (DefaultUrl != null)
        {
            RenderBackButton(builder, 12, () => _navigationManager.NavigateTo(DefaultUrl, false, false));
        }
    }

    /// <summary>
    /// Each call uses six sequence numbers, from sequence to sequence plus five. The callers'
    /// starting values of 0, 6 and 12 keep the three branches' ranges from overlapping; for
    /// example, 6 covers 6 to 11.
    /// </summary>
    private void RenderBackButton(RenderTreeBuilder builder, int sequence, Action onClick)
    {
        // The localized "Go back" text is used as a format string, with the result of Peek passed
        // as its argument.
        string tooltip = string.Format(_localizer["Go back"], _pageHistoryManager.Peek());

        builder.OpenComponent<MudTooltip>(sequence);
        builder.AddAttribute(sequence + 1, "Text", tooltip);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudIconButton>(sequence + 3);
            content.AddAttribute(sequence + 4, "Icon", BackIcon);
            // Passing this as the receiver makes the component re-render after the click is
            // handled.
            content.AddAttribute(sequence + 5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
