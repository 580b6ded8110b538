using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Administration.Automations.Commands;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Queries;
using Welvevex.Matchreporting.Client.Extensions;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using MediatR;
using Microsoft.JSInterop;
using Blazored.LocalStorage;

namespace Welvevex.Matchreporting.Client.Shared.Administration.Automations;

public partial class AddDataShareModal
{
    private string _selectedSnapshotTitle;
    private FormModel _selectedSnapshotForm;

    [CascadingParameter] private MudDialogInstance MudDialog { get; set; }

    [Parameter]
    public FormModel Form { get; set; }

    [Parameter]
    public AddDataShareCommand Model { get; set; } = new();

    [Inject] private IStringLocalizer<AddDataShareModal> _localizer { get; set; }
    [Inject] private PageHistoryManager _pageHistory { get; set; }
    [Inject] private IJSRuntime _jsRuntime { get; set; }
    [Inject] private ILocalStorageService _localStorage { get; set; }
    [Inject] private ClientPreferenceManager _clientPreferenceManager { get; set; }
    [Inject] private HttpClient _httpClient { get; set; }
    [Inject] private IDialogService _dialogService { get; set; }
    [Inject] private ISnackbar _snackBar { get; set; }
    [Inject] private IAuthorizationService _authorizationService { get; set; }
    [Inject] private NavigationManager _navigationManager { get; set; }
    [Inject] private IFileStorageManager _fileManager { get; set; }
    [Inject] private IMediator _mediator { get; set; }

    private EditContext _context;
    private string FormId = Guid.NewGuid().ToString();
    private bool _isValid;

    protected override void OnInitialized()
    {
        // Preselects the first question of the current form; a form without questions leaves
        // it unset.
        Model.QuestionId = Form.Sections.SelectMany(p => p.Questions).FirstOrDefault()?.QuestionId;
        _context = new EditContext(Model);
        // Validates once before any edit so the confirm button starts disabled when the initial
        // model is invalid.
        Validate();
        // Every field change revalidates the whole model, which keeps _isValid and the confirm
        // button in step with the input.
        _context.OnFieldChanged += (sender, args) =>
        {
            Validate();
        };
    }


    /// <summary>
    /// Re-renders after validating: a field reports its change after its ValueChanged has already
    /// re-rendered the dialog, so the Confirm state would otherwise lag one edit behind.
    /// </summary>
    private void Validate()
    {
        _isValid = _context.Validate();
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

    private void Submit()
    {
        MudDialog.Close(DialogResult.Ok(Model));
    }

    private void Cancel() => MudDialog.Cancel();

    private IEnumerable<string> SnapshotErrors()
    {
        var results = new List<string>();
        // Snapshot errors merge the messages of both hidden fields, because the single snapshot
        // field stands for the template id and the version together.
        results.AddRange(_context.GetValidationMessages(() => Model.SourceTemplateId));
        results.AddRange(_context.GetValidationMessages(() => Model.SourceVersion));
        return results.ToArray();
    }

    private string FormatSnapshotErrors => string.Join(" ", SnapshotErrors());

    private async Task InvokeSnapshotPicker()
    {
        var result = await _dialogService.InvokeSnapshotPicker();
        // A null result means the picker was dismissed, and the current selection is kept
        // unchanged.
        if (result != null)
        {
            // The id and version are set before the snapshot loads; a failed load clears the
            // source question and its list, so no question of an earlier snapshot goes with them.
            Model.SourceTemplateId = result.TemplateId;
            Model.SourceVersion = result.Version;
            _selectedSnapshotTitle = result.Title;
            var snapResult = await _mediator.Send(new GetTemplateSnapshotByIdQuery { TemplateId = result.TemplateId, Version = result.Version });
            if (_snackBar.PublishResult(snapResult))
            {
                _selectedSnapshotForm = snapResult.Data.Form;
                // Defaults the source question to the first question of the snapshot; none when
                // it has no questions.
                Model.SourceQuestionId = _selectedSnapshotForm.Sections.SelectMany(p => p.Questions).FirstOrDefault()?.QuestionId ?? Guid.Empty;
            }
            else
            {
                _selectedSnapshotForm = null;
                Model.SourceQuestionId = Guid.Empty;
            }
            // The picker sets the model directly; this re-runs validation as a field edit would.
            _context.NotifyFieldChanged(FieldIdentifier.Create(() => Model.SourceTemplateId));
        }
    }
}
