/*
 * Shows a MudBlazor dialog that edits a FormModel through FormView inside an EditForm checked by
 * FluentValidation, then closes with the model on Confirm or cancels. OnInitialized builds an
 * EditContext over the model before the first render. Validation runs at start, after the first
 * render, on each field change and whenever FormView raises FormHasChanged. Each run stores its
 * result in _isValid, which disables Confirm while the model is invalid.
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
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Blazored.LocalStorage;
using MediatR;
using Microsoft.JSInterop;
using System;
using System.Net.Http;

namespace Welvevex.Matchreporting.Client.Shared.Administration.Templates;

public class EditFormModal : ComponentBase
{
    /// <summary>
    /// Filled from the dialog cascade when the component is shown as a MudBlazor dialog; Submit and
    /// Cancel close the dialog through it.
    /// </summary>
    [CascadingParameter] 
    private MudDialogInstance MudDialog { get; set; } = null!;
    
    /// <summary>
    /// Required: OnInitialized wraps it in the EditContext, and Submit hands back this same
    /// instance as the dialog's data.
    /// </summary>
    [Parameter] 
    public FormModel Model { get; set; } = null!;

    /// <summary>
    /// Created once in OnInitialized and shared by the EditForm, the validator and Validate;
    /// assigning a new Model later does not rebuild it.
    /// </summary>
    private EditContext _context = null!;
    /// <summary>
    /// False until the first Validate runs; the Confirm button's Disabled attribute is computed
    /// from it on every render.
    /// </summary>
    private bool _isValid;
    /// <summary>
    /// A new GUID for each instance, so the Confirm button's form attribute targets this dialog's
    /// form even when several dialogs are open.
    /// </summary>
    private string FormId = Guid.NewGuid().ToString();
    
    [Inject] private IStringLocalizer<EditFormModal> _localizer { get; set; } = null!;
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
    /// Sequence numbers stay fixed for each call site so Blazor can match frames between renders;
    /// changing them makes it rebuild frames instead of updating them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)RenderDialogContent);
        builder.AddAttribute(12, "DialogActions", (RenderFragment)RenderDialogActions);
        builder.CloseComponent();
    }

    private void RenderDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(2);
        // Passing _context rather than Model makes the EditForm validate and raise field changes
        // on the same context that Validate reads.
        builder.AddAttribute(3, "EditContext", _context);
        builder.AddAttribute(4, "id", FormId);
        // EditForm validates again on submit and calls Submit only when that passes, so an invalid
        // model keeps the dialog open.
        builder.AddAttribute(5, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
        // The editContext argument is ignored because it is the same object as _context.
        builder.AddAttribute(6, "ChildContent", (RenderFragment<EditContext>)(editContext => RenderFormFields));
        builder.CloseComponent();
    }

    private void RenderFormFields(RenderTreeBuilder builder)
    {
        // With no parameters it picks up the cascaded EditContext and attaches the
        // FluentValidation rules for the model to it during the first render.
        builder.OpenComponent<FluentValidationValidator>(7);
        builder.CloseComponent();
        builder.AddMarkupContent(8, "\r\n            ");
        builder.OpenComponent<FormView>(9);
        builder.AddAttribute(10, "Model", Model);
        builder.AddAttribute(11, "CanEdit", true);
        // Sections and questions change by code, not through an input, so FormView reports them.
        builder.AddAttribute(26, "FormHasChanged", EventCallback.Factory.Create(this, Validate));
        builder.CloseComponent();
    }

    private void RenderDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(13);
        builder.AddAttribute(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, _localizer["Cancel"].Value)));
        builder.CloseComponent();
        builder.AddMarkupContent(17, "\r\n        ");
        builder.OpenComponent<MudButton>(18);
        builder.AddAttribute(19, "Color", Color.Success);
        builder.AddAttribute(20, "Variant", Variant.Filled);
        builder.AddAttribute(21, "ButtonType", ButtonType.Submit);
        // Re-evaluated on each render, so it reflects the latest _isValid that Validate stored
        // before calling StateHasChanged.
        builder.AddAttribute(22, "Disabled", !_isValid);
        // The button renders in DialogActions, outside the form element, so the HTML form
        // attribute ties it to the form by id and makes its click submit that form.
        builder.AddAttribute(23, "form", FormId);
        builder.AddAttribute(24, "ChildContent", (RenderFragment)(text => text.AddContent(25, _localizer["Confirm"].Value)));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Must exist before the first render, because RenderDialogContent passes it to the
        // EditForm.
        _context = new EditContext(Model);
        Validate();
        // Any edit to an input bound through the EditForm re-validates the whole model, so Confirm
        // follows every change.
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
        // The Ok result carries the same Model instance the caller passed in.
        MudDialog.Close(DialogResult.Ok(Model));
    }

    private void Cancel()
    {
        // Closes with a cancelled result that carries no data.
        MudDialog.Cancel();
    }
}
