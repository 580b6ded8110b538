/*
 * Builds a dialog form by hand with RenderTreeBuilder that fills an AddDataShareCommand. The user
 * picks a template snapshot through a picker dialog, then a source question from that snapshot's
 * form, and optionally a question of the given Form to show at. A single EditContext over Model
 * carries FluentValidation rules, and every field change re-validates and stores the outcome in
 * _isValid, which enables or disables Confirm. Confirm sits outside the EditForm and submits it by
 * id. A valid submit closes the dialog with Model as its result, while Cancel closes it with none.
 */
using System.Linq.Expressions;
using Blazored.FluentValidation;
using Blazored.LocalStorage;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Commands;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Queries;
using Welvevex.Matchreporting.Client.Extensions;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;

namespace Welvevex.Matchreporting.Client.Shared.Administration.Reports;

public class AddDataShareModal : ComponentBase
{
    [Inject]
    private IStringLocalizer<AddDataShareModal> _localizer { get; set; } = default!;
    [Inject]
    private PageHistoryManager _pageHistory { get; set; } = default!;
    [Inject]
    private IJSRuntime _jsRuntime { get; set; } = default!;
    [Inject]
    private ILocalStorageService _localStorage { get; set; } = default!;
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
    /// Title of the picked snapshot shown in the snapshot field; null, so an empty field, until the
    /// picker returns a snapshot.
    /// </summary>
    private string? _selectedSnapshotTitle;
    /// <summary>
    /// Form of the picked snapshot; while null the source question select is not rendered at all,
    /// and it becomes null again when a snapshot load fails.
    /// </summary>
    private FormModel? _selectedSnapshotForm;
    /// <summary>
    /// Created once in OnInitialized around Model; the null-forgiving uses in Validate and
    /// SnapshotErrors rely on that having run first.
    /// </summary>
    private EditContext? _context;
    /// <summary>
    /// Result of the latest Validate call; Confirm is disabled while it is false.
    /// </summary>
    private bool _isValid;
    /// <summary>
    /// The id of the form. Used for the submit button to be able to submit without being in the form
    /// </summary>
    private string FormId = Guid.NewGuid().ToString();
    [CascadingParameter]
    private MudDialogInstance MudDialog { get; set; } = default!;
    /// <summary>
    /// Edited in place by the selects and the snapshot picker, and handed back as the dialog result
    /// on a valid submit.
    /// </summary>
    [Parameter]
    public AddDataShareCommand Model { get; set; } = new();
    /// <summary>
    /// Source of the show-at question list; it must be supplied, since BuildShowAtQuestionItems
    /// reads Form.Sections without a null check.
    /// </summary>
    [Parameter]
    public FormModel Form { get; set; } = default!;

    /// <summary>
    /// Content and actions are passed as separate render fragments so the dialog can place the
    /// buttons outside the form body.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)BuildDialogContent);
        builder.AddAttribute(2, "DialogActions", (RenderFragment)BuildDialogActions);
        builder.CloseComponent();
    }

    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(0);
        builder.AddAttribute(1, "EditContext", _context);
        builder.AddAttribute(2, "id", FormId);
        // Fires only when the EditContext validates, so Submit never closes the dialog with a
        // model that failed its rules.
        builder.AddAttribute(3, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
        // The fragment ignores its EditContext argument because the component keeps its own
        // reference in _context.
        builder.AddAttribute(4, "ChildContent", (RenderFragment<EditContext>)(_ => BuildFormContent));
        builder.CloseComponent();
    }

    private void BuildFormContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentValidationValidator>(0);
        builder.CloseComponent();

        // Hidden fields bind the snapshot's template id and version into the form without showing
        // editable inputs for them.
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "style", "display:none;");
        builder.OpenComponent<MudTextField<Guid>>(3);
        builder.AddAttribute(4, "id", "sourceTemplateId");
        builder.AddAttribute(5, "For", (Expression<Func<Guid>>)(() => Model.SourceTemplateId));
        builder.AddAttribute(6, "Value", Model.SourceTemplateId);
        builder.CloseComponent();
        builder.OpenComponent<MudTextField<int>>(7);
        builder.AddAttribute(8, "id", "sourceVersion");
        builder.AddAttribute(9, "For", (Expression<Func<int>>)(() => Model.SourceVersion));
        builder.AddAttribute(10, "Value", Model.SourceVersion);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<MudGrid>(11);
        builder.AddAttribute(12, "ChildContent", (RenderFragment)BuildGridContent);
        builder.CloseComponent();
    }

    private void BuildGridContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddAttribute(1, "xs", 12);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildSnapshotField);
        builder.CloseComponent();

        // Frames 3 to 5 are skipped until a snapshot form has loaded; the sequence numbers still
        // rise within the method, so the diff stays consistent either way.
        if (_selectedSnapshotForm != null)
        {
            builder.OpenComponent<MudItem>(3);
            builder.AddAttribute(4, "xs", 12);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildSourceQuestionSelect);
            builder.CloseComponent();
        }

        builder.OpenComponent<MudItem>(6);
        builder.AddAttribute(7, "xs", 12);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)BuildShowAtQuestionSelect);
        builder.CloseComponent();
    }

    private void BuildSnapshotField(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudField>(0);
        // Marks the field as in error when either the template id or the version has validation
        // messages.
        builder.AddAttribute(1, "Error", SnapshotErrors().Any());
        builder.AddAttribute(2, "ErrorText", FormatSnapshotErrors);
        builder.AddAttribute(3, "Label", _localizer["Snapshot"].Value);
        builder.AddAttribute(4, "Adornment", Adornment.Start);
        builder.AddAttribute(5, "AdornmentIcon", Icons.Material.Filled.Search);
        // Clicking the search icon opens the snapshot picker instead of accepting typed input.
        builder.AddAttribute(6, "OnAdornmentClick", EventCallback.Factory.Create<MouseEventArgs>(this, InvokeSnapshotPicker));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(content => content.AddContent(0, _selectedSnapshotTitle)));
        builder.CloseComponent();
    }

    private void BuildSourceQuestionSelect(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudSelect<Guid>>(0);
        builder.AddAttribute(1, "For", (Expression<Func<Guid>>)(() => Model.SourceQuestionId));
        builder.AddAttribute(2, "Label", _localizer["SourceQuestion"].Value);
        builder.AddAttribute(3, "Value", Model.SourceQuestionId);
        // Writes the chosen question id straight into Model; validation then runs through the
        // context's field-changed handler.
        builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<Guid>(this, value => { Model.SourceQuestionId = value; }));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildSourceQuestionItems);
        builder.CloseComponent();
    }

    private void BuildSourceQuestionItems(RenderTreeBuilder builder)
    {
        // Flattens all sections' questions in order; it falls back to an empty list so a missing
        // snapshot form renders no items.
        IEnumerable<QuestionModel> questions = _selectedSnapshotForm?.Sections.SelectMany(p => p.Questions) ?? Array.Empty<QuestionModel>();
        foreach (QuestionModel item in questions)
        {
            builder.OpenComponent<MudSelectItem<Guid>>(0);
            builder.AddAttribute(1, "Value", item.QuestionId);
            // Long question texts are cut through the Truncate extension with a limit of 50 and an
            // ellipsis, keeping the dropdown narrow.
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, item.Text.Truncate(50, "…"))));
            builder.CloseComponent();
        }
    }

    private void BuildShowAtQuestionSelect(RenderTreeBuilder builder)
    {
        // Uses a nullable Guid so the clear button can set Model.QuestionId back to null, meaning
        // no show-at question.
        builder.OpenComponent<MudSelect<Guid?>>(0);
        builder.AddAttribute(1, "For", (Expression<Func<Guid?>>)(() => Model.QuestionId));
        builder.AddAttribute(2, "Label", _localizer["ShowAtQuestion"].Value);
        builder.AddAttribute(3, "Clearable", true);
        builder.AddAttribute(4, "Value", Model.QuestionId);
        builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => { Model.QuestionId = value; }));
        builder.AddAttribute(6, "ChildContent", (RenderFragment)BuildShowAtQuestionItems);
        builder.CloseComponent();
    }

    private void BuildShowAtQuestionItems(RenderTreeBuilder builder)
    {
        QuestionModel[] questions = Form.Sections.SelectMany(p => p.Questions).ToArray();
        foreach (QuestionModel item in questions)
        {
            builder.OpenComponent<MudSelectItem<Guid?>>(0);
            // Cast to Guid? so the item value type matches the nullable select's value type.
            builder.AddAttribute(1, "Value", (Guid?)item.QuestionId);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, item.Text.Truncate(50, "…"))));
            builder.CloseComponent();
        }
    }

    private void BuildDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, _localizer["Cancel"].Value)));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(3);
        builder.AddAttribute(4, "Color", Color.Success);
        builder.AddAttribute(5, "Variant", Variant.Filled);
        // Follows the last validation result, so Confirm stays off until the model passes its
        // rules.
        builder.AddAttribute(6, "Disabled", !_isValid);
        builder.AddAttribute(7, "ButtonType", ButtonType.Submit);
        // The HTML form attribute ties this submit button to the EditForm by its generated id,
        // because the actions render outside that form.
        builder.AddAttribute(8, "form", FormId);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(content => content.AddContent(0, _localizer["Confirm"].Value)));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // The context wraps the current Model instance; because this runs only once, a later
        // replacement of the Model parameter would not be tracked.
        _context = new(Model);
        Validate();
        // Field changes trigger revalidation; the snapshot picker signals its change itself.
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

    /// <summary>
    /// Runs every validator attached to the context, stores the outcome for the Confirm button and
    /// requests a re-render so error texts refresh.
    /// </summary>
    private void Validate()
    {
        _isValid = _context!.Validate();
        StateHasChanged();
    }

    private void Submit()
    {
        // Returns the edited Model as an Ok result to whoever opened the dialog.
        MudDialog.Close(DialogResult.Ok(Model));
    }

    /// <summary>
    /// Cancels the Modal.
    /// </summary>
    private void Cancel() => MudDialog.Cancel();

    /// <summary>
    /// Gathers the messages for both snapshot fields into one list, which is empty when the
    /// snapshot choice is valid.
    /// </summary>
    private IEnumerable<string> SnapshotErrors()
    {
        List<string> result = new();
        result.AddRange(_context!.GetValidationMessages(() => Model.SourceTemplateId));
        result.AddRange(_context.GetValidationMessages(() => Model.SourceVersion));
        return result.ToArray();
    }

    /// <summary>
    /// Formats the snapshot selection error messages for MudTextField
    /// </summary>
    private string FormatSnapshotErrors => string.Join(" ", SnapshotErrors());

    private async Task InvokeSnapshotPicker()
    {
        // A null result means the picker was dismissed, and then nothing in the model changes.
        SnapshotResponseItem? snapshot = await _dialogService.InvokeSnapshotPicker(null);
        if (snapshot is not null)
        {
            Model.SourceTemplateId = snapshot.TemplateId;
            Model.SourceVersion = snapshot.Version;
            _selectedSnapshotTitle = snapshot.Title;
            // Fetch the form snapshot
            GetTemplateSnapshotByIdQuery query = new() { TemplateId = snapshot.TemplateId, Version = snapshot.Version };
            // Loads the chosen snapshot's form so its questions can fill the source question
            // select.
            var result = await _mediator.Send(query);
            // When PublishResult reports success, the loaded form replaces the earlier one;
            // otherwise the else branch clears the earlier selection.
            if (_snackBar.PublishResult(result))
            {
                _selectedSnapshotForm = result.Data.Form;
                // Check if the currently selected question is contained in the new template
                if (!_selectedSnapshotForm.Sections.SelectMany(p => p.Questions).Any(p => p.QuestionId == Model.SourceQuestionId))
                {
                    // Example: a question chosen from snapshot A is not in newly picked snapshot
                    // B, so the id resets to empty and the user must choose again.
                    Model.SourceQuestionId = Guid.Empty;
                }
            }
            else
            {
                // A failed load keeps no question of an earlier snapshot with the new id and version.
                _selectedSnapshotForm = null;
                Model.SourceQuestionId = Guid.Empty;
            }
            // The picker sets the model directly; this re-runs validation as a field edit would.
            _context.NotifyFieldChanged(FieldIdentifier.Create(() => Model.SourceTemplateId));
        }
    }
}
