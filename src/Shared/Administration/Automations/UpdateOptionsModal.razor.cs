/*
 * Backs a MudBlazor dialog that edits an automation's options, held in an
 * UpdateAutomationOptionsCommand. An EditContext wraps the model, and every field change reruns
 * validation, which sets the Confirm state and collects the template and version messages shown
 * for the snapshot. The due date is either an offset from the match or a fixed UTC date, and
 * switching modes clears the other value. The snapshot and offset pickers open nested dialogs,
 * write their results straight into the model, then raise a field change so validation catches up.
 * Confirm closes the dialog with the edited model and snapshot title, and Cancel closes it with no
 * result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using System.Net.Http;
using System;
using Blazored.LocalStorage;
using Microsoft.Extensions.Localization;
using Welvevex.Matchreporting.Client.Extensions;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using MediatR;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Authorization;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Queries;
using Welvevex.Matchreporting.Application.Features.Administration.Automations.Commands;
using System.ComponentModel.DataAnnotations;

namespace Welvevex.Matchreporting.Client.Shared.Administration.Automations;

public partial class UpdateOptionsModal
{
    /// <summary>
    /// Returned through DialogResult.Ok on confirm, and both values are fixed once it is built.
    /// </summary>
    public class UpdateOptionsModalResult
    {
        public UpdateOptionsModalResult(UpdateAutomationOptionsCommand command, string snapshotTitle)
        {
            Command = command;
            SnapshotTitle = snapshotTitle;
        }

        public UpdateAutomationOptionsCommand Command { get; }

        public string SnapshotTitle { get; }
    }

    [Inject]
    private IStringLocalizer<UpdateOptionsModal> _localizer { get; set; }

    [Inject]
    private PageHistoryManager _pageHistory { get; set; }

    [Inject]
    private IJSRuntime _jsRuntime { get; set; }

    [Inject]
    private ILocalStorageService _localStorage { get; set; }

    [Inject]
    private ClientPreferenceManager _clientPreferenceManager { get; set; }

    [Inject]
    private HttpClient _httpClient { get; set; }

    [CascadingParameter]
    private MudDialogInstance MudDialog { get; set; }

    [Inject]
    private IDialogService _dialogService { get; set; }

    [Inject]
    private ISnackbar _snackBar { get; set; }

    [Inject]
    private IAuthorizationService _authorizationService { get; set; }

    [Inject]
    private NavigationManager _navigationManager { get; set; }

    [Parameter]
    public UpdateAutomationOptionsCommand Model { get; set; }

    private EditContext _context;
    /// <summary>
    /// Holds the outcome of the last whole-model validation, which sets the Confirm state.
    /// </summary>
    private bool _isValid;

    private IEnumerable<string> _snapshotErrors = Array.Empty<string>();
    private bool _enableOffset = true;

    [Inject]
    private IFileStorageManager _fileManager { get; set; }
    [Inject]
    private IMediator _mediator { get; set; }

    protected override void OnInitialized()
    {
        _context = new EditContext(Model);
        Validate();
        // Whichever field changed, the whole model is revalidated, so a notification on one field
        // also refreshes the messages of related fields.
        _context.OnFieldChanged += (_, _) => Validate();
        UpdateErrorMessagesForSnapshot();
        // Opens in the mode the automation uses: fixed when it has a fixed date.
        _enableOffset = Model.FixedDueDateUTC is null;
    }

    /// <summary>
    /// Re-renders after validating: a field reports its change after its ValueChanged has already
    /// re-rendered the dialog, so the Confirm state would otherwise lag one edit behind.
    /// </summary>
    private void Validate()
    {
        _isValid = _context.Validate();
        UpdateErrorMessagesForSnapshot();
        StateHasChanged();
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

    private string FormatSnapshotErrors => string.Join(" ", _snapshotErrors);

    [Parameter]
    public string SnapshotTitle { get; set; }

    /// <summary>
    /// Entering offset mode clears the fixed date, and entering fixed mode clears the offset, so
    /// the mode just left keeps no value.
    /// </summary>
    private void DueDateOptionsChanged(bool enableOffset)
    {
        if (enableOffset)
        {
            Model.FixedDueDateUTC = null;
        }
        else
        {
            Model.SyncDueDateFromMatchWithOffset = null;
        }

        _enableOffset = enableOffset;
        // Only one field is named, but the handler validates the whole model, so whichever field
        // was cleared is rechecked too.
        _context.NotifyFieldChanged(FieldIdentifier.Create(() => Model.FixedDueDateUTC));
    }

    private void UpdateErrorMessagesForSnapshot()
    {
        List<string> errors = new();

        // Only the TemplateId and Version messages are gathered, and FormatSnapshotErrors joins
        // them with spaces, so messages A and B show as "A B".
        errors.AddRange(_context.GetValidationMessages(() => Model.TemplateId));
        errors.AddRange(_context.GetValidationMessages(() => Model.Version));

        _snapshotErrors = errors.ToArray();
    }

    private async Task InvokeSnapshotPicker()
    {
        // Starts the picker from the current template, and a null selection leaves the model and
        // title unchanged.
        var selection = await _dialogService.InvokeSnapshotVersionPicker(Model.TemplateId, null);

        if (selection is not null)
        {
            // These assignments bypass the bound inputs, so the change is signalled here to rerun
            // validation and the snapshot message.
            Model.TemplateId = selection.TemplateId;
            Model.Version = selection.Version;
            SnapshotTitle = selection.Title;
            _context.NotifyFieldChanged(FieldIdentifier.Create(() => Model.TemplateId));
        }
    }

    private async Task InvokeOffsetPickerModal()
    {
        // The picker is seeded with the current UTC time, and a result with no value leaves the
        // existing offset in place.
        var result = await _dialogService.InvokeOffsetPickerModal(DateTime.UtcNow, true, null);
        if (result.HasValue)
        {
            Model.SyncDueDateFromMatchWithOffset = result;
            _context.NotifyFieldChanged(FieldIdentifier.Create(() => Model.SyncDueDateFromMatchWithOffset));
        }
    }

    private void Submit()
    {
        // Passes back the Model object bound to this dialog, edited in place, together with the
        // possibly updated SnapshotTitle.
        MudDialog.Close(DialogResult.Ok(new UpdateOptionsModalResult(Model, SnapshotTitle)));
    }

    /// <summary>
    /// Cancelling returns no result, yet edits already written into Model stay on that object.
    /// </summary>
    private void Cancel() => MudDialog.Cancel();
}
