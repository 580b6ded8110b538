/*
 * Shows a MudBlazor dialog that edits an InvisibilityRuleModel through InvisibilityRuleView, also
 * passing that view a QuestionModel, inside an EditForm checked by FluentValidation. OnInitialized
 * builds an EditContext over the rule before the first render. Validation runs at start, after the
 * first render and on each field change, and stores its result in _isValid, which disables Confirm
 * while the rule is invalid. Confirm closes the dialog with the rule, and Cancel closes it with no
 * data.
 */
using Blazored.FluentValidation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Rules;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Blazored.LocalStorage;
using MediatR;
using Microsoft.JSInterop;
using System;
using System.Net.Http;

namespace Welvevex.Matchreporting.Client.Shared.Administration.Templates;

public class EditInvisibilityRuleModal : ComponentBase
{
    /// <summary>
    /// Filled from the dialog cascade when the component is shown as a MudBlazor dialog; both
    /// buttons close the dialog through it.
    /// </summary>
    [CascadingParameter] 
    private MudDialogInstance MudDialog { get; set; } = null!;
    
    /// <summary>
    /// Required: the EditContext is built over it, and Submit hands back this same instance as the
    /// dialog's result.
    /// </summary>
    [Parameter] 
    public InvisibilityRuleModel Model { get; set; } = null!;

    /// <summary>
    /// Only forwarded to InvisibilityRuleView; the EditContext covers Model alone, so nothing here
    /// validates or returns the question.
    /// </summary>
    [Parameter]
    public QuestionModel Question { get; set; } = null!;

    /// <summary>
    /// Built once in OnInitialized; the EditForm, the validator and Validate all work on this one
    /// context.
    /// </summary>
    private EditContext _context = null!;
    /// <summary>
    /// Starts false, so Confirm stays disabled until a validation pass succeeds.
    /// </summary>
    private bool _isValid;
    /// <summary>
    /// A new GUID for each instance, giving the Confirm button a form id that no other open dialog
    /// shares.
    /// </summary>
    private string FormId = Guid.NewGuid().ToString();
    
    [Inject] private IStringLocalizer<EditInvisibilityRuleModal> _localizer { get; set; } = null!;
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

    /// <summary>
    /// Each call site keeps a constant sequence number so Blazor can diff frames between renders;
    /// renumbering forces frames to be rebuilt rather than updated.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)RenderDialogContent);
        builder.AddAttribute(13, "DialogActions", (RenderFragment)RenderDialogActions);
        builder.CloseComponent();
    }

    private void RenderDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(2);
        // Passing the shared _context, not Model, lets Validate see the same validation state and
        // messages the form shows.
        builder.AddAttribute(3, "EditContext", _context);
        builder.AddAttribute(4, "id", FormId);
        // Submit is reached only after EditForm's own validation on submit passes.
        builder.AddAttribute(5, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
        // The editContext argument is ignored because it is the same object as _context.
        builder.AddAttribute(6, "ChildContent", (RenderFragment<EditContext>)(editContext => RenderFormFields));
        builder.CloseComponent();
    }

    private void RenderFormFields(RenderTreeBuilder builder)
    {
        // Without parameters it takes the cascaded EditContext and registers the FluentValidation
        // rules for the rule model during the first render.
        builder.OpenComponent<FluentValidationValidator>(7);
        builder.CloseComponent();
        builder.AddMarkupContent(8, "\r\n            ");
        builder.OpenComponent<InvisibilityRuleView>(9);
        builder.AddAttribute(10, "Model", Model);
        builder.AddAttribute(11, "Question", Question);
        builder.AddAttribute(12, "CanEdit", true);
        builder.CloseComponent();
    }

    private void RenderDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(14);
        builder.AddAttribute(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(16, "ChildContent", (RenderFragment)(text => text.AddContent(17, _localizer["Cancel"].Value)));
        builder.CloseComponent();
        builder.AddMarkupContent(18, "\r\n        ");
        builder.OpenComponent<MudButton>(19);
        builder.AddAttribute(20, "Color", Color.Success);
        builder.AddAttribute(21, "Variant", Variant.Filled);
        builder.AddAttribute(22, "ButtonType", ButtonType.Submit);
        // The Confirm button sits in DialogActions outside the form element; this attribute links
        // it to the form by id so its click submits that form.
        builder.AddAttribute(23, "form", FormId);
        // Re-evaluated on every render from the _isValid value stored by the latest Validate call.
        builder.AddAttribute(24, "Disabled", !_isValid);
        builder.AddAttribute(25, "ChildContent", (RenderFragment)(text => text.AddContent(26, _localizer["Confirm"].Value)));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Has to be created before the first render, because RenderDialogContent passes it to the
        // EditForm.
        _context = new EditContext(Model);
        Validate();
        // Every field change reported through the form re-validates the whole rule and re-renders,
        // which keeps Confirm in step with the edits.
        _context.OnFieldChanged += (sender, args) => { Validate(); };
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
        // The Ok result carries the same rule instance the caller supplied.
        MudDialog.Close(DialogResult.Ok(Model));
    }

    private void Cancel()
    {
        // Ends the dialog with a cancelled result that carries no data.
        MudDialog.Cancel();
    }
}
