using Blazored.LocalStorage;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Commands;
using Welvevex.Matchreporting.Application.Features.Models;
using Welvevex.Matchreporting.Client.Extensions;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;

namespace Welvevex.Matchreporting.Client.Shared.Administration.Reports;

public partial class UpdateOptionsModal
{
    private bool _enableOffset;

    #region BlazorInject

    [Inject] private IStringLocalizer<UpdateOptionsModal> _localizer { get; set; } = null!;
    [Inject] private PageHistoryManager _pageHistory { get; set; } = null!;
    [Inject] private IJSRuntime _jsRuntime { get; set; } = null!;
    [Inject] private ILocalStorageService _localStorage { get; set; } = null!;
    [Inject] private ClientPreferenceManager _clientPreferenceManager { get; set; } = null!;
    [Inject] private HttpClient _httpClient { get; set; } = null!;
    [Inject] private IDialogService _dialogService { get; set; } = null!;
    [Inject] private ISnackbar _snackBar { get; set; } = null!;
    [Inject] private IAuthorizationService _authorizationService { get; set; } = null!;
    [Inject] private NavigationManager _navigationManager { get; set; } = null!;
    [Inject] private IFileStorageManager _fileManager { get; set; } = null!;
    [Inject] private IMediator _mediator { get; set; } = null!;

    #endregion BlazorInject

    [CascadingParameter]
    private MudDialogInstance? MudDialog { get; set; }

    [Parameter] public SetOptionsCommand Model { get; set; } = new();
    [Parameter] public MatchModel MatchModel { get; set; } = new();

    private EditContext _context = default!;
    private string FormId = Guid.NewGuid().ToString();
    private bool _isValid;

    protected override void OnInitialized()
    {
        // Offset mode is the default only when a match is supplied and no fixed date is set; the markup hides the Offset
        // choice when MatchModel is null, so fixed date is the only reachable mode then.
        _enableOffset = MatchModel != null && Model.Options.FixedDueDateUTC is null;

        _context = new EditContext(Model);
        // Validate once up front so Confirm starts disabled when the incoming model is already
        // invalid.
        Validate();

        // Rerun validation after every field edit so the Confirm button's disabled state tracks
        // the current form, not just the state when the dialog opened.
        _context.OnFieldChanged += (_, _) => Validate();
    }

    /// <summary>
    /// The validator attaches to the EditContext while the form first renders, so the up-front
    /// validation in OnInitialized finds no rules; this one sets the Confirm state and messages.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            Validate();
        }
    }

    private void Validate()
    {
        _isValid = _context.Validate();
        StateHasChanged();
    }

    /// <summary>
    /// Only reached through OnValidSubmit, so the caller receives a model that passed validation.
    /// </summary>
    private void Submit() => MudDialog!.Close(DialogResult.Ok(Model));

    private void Cancel() => MudDialog!.Cancel();

    private void DueDateOptionsChanged(bool enableOffset)
    {
        // Exactly one due-date source stays set: switching modes clears the other field so the
        // returned options never carry both.
        if (enableOffset) Model.Options.FixedDueDateUTC = null;
        else Model.Options.SyncDueDateFromMatchWithOffset = null;
        _enableOffset = enableOffset;
    }

    private async Task InvokeOffsetPickerModal()
    {
        var result =
            await _dialogService.InvokeOffsetPickerModal(DateTime.UtcNow, true);

        // A null result means the picker was dismissed; the existing offset is kept.
        if (result is not null)
        {
            Model.Options.SyncDueDateFromMatchWithOffset = result;
            // The picker sets the model directly; this re-runs validation as a field edit would.
            _context.NotifyFieldChanged(FieldIdentifier.Create(() => Model.Options.SyncDueDateFromMatchWithOffset));
        }
    }
}
