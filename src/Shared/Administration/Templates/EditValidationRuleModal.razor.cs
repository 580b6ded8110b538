/*
 * A MudBlazor dialog for editing a validation rule, with its form built by hand in
 * BuildRenderTree. OnInitialized wraps Model in an EditContext and validates it again after every
 * field change. The latest result sets `_isValid`, which enables or disables Confirm. Confirm sits
 * in the dialog actions, outside the form, and submits it through the shared FormId. A valid
 * submit closes the dialog with Model as the result, and Cancel closes it with a cancelled result.
 */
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
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Rules;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;

namespace Welvevex.Matchreporting.Client.Shared.Administration.Templates;

public class EditValidationRuleModal : ComponentBase
{
    /// <summary>
    /// Cascaded by the dialog host, so the component must be opened as a MudBlazor dialog; Submit
    /// and Cancel both go through it.
    /// </summary>
    [CascadingParameter]
    private MudDialogInstance MudDialog { get; set; } = default!;
    [Parameter]
    public ValidationRuleModel Model { get; set; } = default!;
    [Parameter]
    public QuestionModel Question { get; set; } = default!;

    [Inject]
    private IStringLocalizer<EditValidationRuleModal> _localizer { get; set; } = default!;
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
    /// Set in OnInitialized before the first render, because the EditForm below is handed this
    /// context rather than a model.
    /// </summary>
    private EditContext _context = default!;
    private bool _isValid;
    /// <summary>
    /// A new id per instance, so the Confirm button's form attribute targets this dialog's form and
    /// not another one on the page.
    /// </summary>
    private string FormId = Guid.NewGuid().ToString();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<EditForm>(2);
            content.AddAttribute(3, "EditContext", _context);
            content.AddAttribute(4, "id", FormId);
            // EditForm only invokes this after the context validates, so Submit never runs on an
            // invalid rule.
            content.AddAttribute(5, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
            content.AddAttribute(6, "ChildContent", (RenderFragment<EditContext>)(editContext => form =>
            {
                // Attaches to the cascaded EditContext when it renders, which is why rules only
                // apply once the first render has finished.
                form.OpenComponent<FluentValidationValidator>(7);
                form.CloseComponent();
                form.OpenComponent<ValidationRuleView>(9);
                // Receives the same Model instance the EditContext tracks, so field changes made
                // in the view reach the OnFieldChanged handler.
                form.AddAttribute(10, "Model", Model);
                form.AddAttribute(11, "Question", Question);
                form.AddAttribute(12, "CanEdit", true);
                form.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(13, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(14);
            actions.AddAttribute(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(16, "ChildContent", (RenderFragment)(text => text.AddContent(17, _localizer["Cancel"].Value)));
            actions.CloseComponent();
            actions.OpenComponent<MudButton>(19);
            actions.AddAttribute(20, "Color", Color.Success);
            // Uses the value from the most recent Validate call, so the button is disabled until
            // the first-render validation passes.
            actions.AddAttribute(21, "Disabled", !_isValid);
            actions.AddAttribute(22, "Variant", Variant.Filled);
            actions.AddAttribute(23, "ButtonType", ButtonType.Submit);
            // The HTML form attribute lets this submit button, rendered outside the EditForm,
            // submit it by id.
            actions.AddAttribute(24, "form", FormId);
            actions.AddAttribute(25, "ChildContent", (RenderFragment)(text => text.AddContent(26, _localizer["Confirm"].Value)));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        _context = new EditContext(Model);
        Validate();
        // Runs for every field change reported to the context, keeping `_isValid` in step with
        // each edit.
        _context.OnFieldChanged += (sender, args) => Validate();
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
        // Hands the edited Model back as the dialog's result data for the caller to read.
        MudDialog.Close(DialogResult.Ok(Model));
    }

    private void Cancel()
    {
        // Closes without result data, so the caller sees a cancelled dialog.
        MudDialog.Cancel();
    }
}
