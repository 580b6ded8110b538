/*
 * Shows a MudBlazor dialog for editing a FieldModel. The dialog holds an EditForm with a
 * FluentValidation validator, and a FieldView in edit mode. The model is validated when the
 * component is initialized, again after the first render, and on every field change. Each result
 * is stored in _isValid, which enables or disables the Confirm button. Confirm closes the dialog
 * with the model as an Ok result, and Cancel closes it as canceled.
 */
using System;
using System.Net.Http;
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
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Fields;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;

namespace Welvevex.Matchreporting.Client.Shared.Administration.Templates;

public class EditFieldModal : ComponentBase
{
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; } = default!;
    [Parameter] public FieldModel Model { get; set; } = default!;
    [Inject] private IStringLocalizer<EditFieldModal> _localizer { get; set; } = default!;
    [Inject] private PageHistoryManager _pageHistory { get; set; } = default!;
    [Inject] private IJSRuntime _jsRuntime { get; set; } = default!;
    [Inject] private ILocalStorageService _localStorage { get; set; } = default!;
    [Inject] private ClientPreferenceManager _clientPreferenceManager { get; set; } = default!;
    [Inject] private HttpClient _httpClient { get; set; } = default!;
    [Inject] private IDialogService _dialogService { get; set; } = default!;
    [Inject] private ISnackbar _snackBar { get; set; } = default!;
    [Inject] private IAuthorizationService _authorizationService { get; set; } = default!;
    [Inject] private NavigationManager _navigationManager { get; set; } = default!;
    [Inject] private IFileStorageManager _fileManager { get; set; } = default!;
    [Inject] private IMediator _mediator { get; set; } = default!;

    /// <summary>
    /// Created from Model in OnInitialized, before the first render, because the EditForm is given
    /// this context. The validator and Validate both work on this same instance.
    /// </summary>
    private EditContext _context = default!;
    /// <summary>
    /// A new id for each instance, so the Confirm button can point at this dialog's form even when
    /// more than one dialog is open.
    /// </summary>
    private string FormId = Guid.NewGuid().ToString();
    /// <summary>
    /// Starts false, so Confirm stays disabled until a validation has passed.
    /// </summary>
    private bool _isValid;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers are fixed literals, so the renderer can match each frame across
        // re-renders.
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.OpenComponent<EditForm>(2);
            contentBuilder.AddAttribute(3, "EditContext", _context);
            contentBuilder.AddAttribute(4, "id", FormId);
            // Submit is only called when validation passes, so the dialog never closes as Ok with
            // a model that fails the rules.
            contentBuilder.AddAttribute(5, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
            contentBuilder.AddAttribute(6, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                // Attaches its rules to the EditContext that EditForm cascades. Until it has
                // rendered once, Validate finds no rules.
                formBuilder.OpenComponent<FluentValidationValidator>(7);
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(8, "\r\n            ");
                formBuilder.OpenComponent<FieldView>(9);
                formBuilder.AddAttribute(10, "Model", Model);
                // FieldView gets the same Model reference that Submit later returns.
                formBuilder.AddAttribute(11, "CanEdit", true);
                formBuilder.CloseComponent();
            }));
            contentBuilder.CloseComponent();
        }));
        builder.AddAttribute(12, "DialogActions", (RenderFragment)(actionsBuilder =>
        {
            actionsBuilder.OpenComponent<MudButton>(13);
            actionsBuilder.AddAttribute(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actionsBuilder.AddAttribute(15, "ChildContent", (RenderFragment)(textBuilder =>
            {
                textBuilder.AddContent(16, _localizer["Cancel"].Value);
            }));
            actionsBuilder.CloseComponent();
            // Confirm is rendered in DialogActions, outside the form. Its submit type and the form
            // id on the next lines still tie it to the form.
            actionsBuilder.AddMarkupContent(17, "\r\n        ");
            actionsBuilder.OpenComponent<MudButton>(18);
            actionsBuilder.AddAttribute(19, "Color", Color.Success);
            actionsBuilder.AddAttribute(20, "Variant", Variant.Filled);
            actionsBuilder.AddAttribute(21, "ButtonType", ButtonType.Submit);
            // Reflects the last Validate call. A field edit re-validates through OnFieldChanged.
            actionsBuilder.AddAttribute(22, "Disabled", !_isValid);
            actionsBuilder.AddAttribute(23, "form", FormId);
            actionsBuilder.AddAttribute(24, "ChildContent", (RenderFragment)(textBuilder =>
            {
                textBuilder.AddContent(25, _localizer["Confirm"].Value);
            }));
            actionsBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        _context = new EditContext(Model);
        Validate();
        // Every field change re-runs full-model validation, so Confirm tracks the current state of
        // all fields, not just the edited one.
        _context.OnFieldChanged += (sender, args) => { Validate(); };
    }

    /// <summary>
    /// Re-renders after validating: a field reports its change after its ValueChanged has already
    /// re-rendered the dialog, so the Confirm state would otherwise lag one edit behind.
    /// </summary>
    private void Validate()
    {
        // Validate returns true only when no validation messages remain on the context.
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
        // The caller reads the edited Model from the result's Data.
        MudDialog.Close(DialogResult.Ok(Model));
    }

    private void Cancel()
    {
        // Closes with a canceled result, so no model is handed back.
        MudDialog.Cancel();
    }
}
