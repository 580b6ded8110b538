/*
 * Shows a dialog that edits a SectionModel through SectionView inside an EditForm validated by
 * FluentValidation. OnInitialized creates an EditContext over Model, and every field change reruns
 * validation over the whole model into _isValid. Each render reads _isValid to enable or disable
 * the Confirm button. That button submits the form by its id from outside it. A valid submit
 * closes the dialog with Model as the Ok result, and Cancel closes it as cancelled.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Blazored.FluentValidation;
using Blazored.LocalStorage;
using MediatR;
using System;
using System.Net.Http;

namespace Welvevex.Matchreporting.Client.Shared.Administration.Templates
{
    public class EditSectionModal : ComponentBase
    {
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; } = default!;

        /// <summary>
        /// Required before OnInitialized, where the EditContext is built over it; a null model is
        /// rejected there.
        /// </summary>
        [Parameter] public SectionModel Model { get; set; } = default!;

        [Inject] private IStringLocalizer<EditSectionModal> _localizer { get; set; } = default!;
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
        /// A fresh id per dialog, so the Confirm button outside the form submits only this one.
        /// </summary>
        private readonly string FormId = Guid.NewGuid().ToString();
        private EditContext _context = default!;
        /// <summary>
        /// False until Validate first runs.
        /// </summary>
        private bool _isValid;

        /// <summary>
        /// Sequence numbers are constant per position so renders can be diffed; the missing numbers
        /// are fine.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<EditForm>(2);
                content.AddAttribute(3, "EditContext", _context);
                content.AddAttribute(4, "id", FormId);
                // Runs only after the context validates on submit, so Submit never fires with
                // messages present.
                content.AddAttribute(5, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
                content.AddAttribute(6, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    // Attaches to the cascaded EditContext during the first render.
                    form.OpenComponent<FluentValidationValidator>(7);
                    form.CloseComponent();
                    form.OpenComponent<SectionView>(9);
                    form.AddAttribute(10, "Model", Model);
                    form.AddAttribute(11, "CanEdit", true);
                    form.CloseComponent();
                }));
                content.CloseComponent();
            }));
            builder.AddAttribute(12, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(13);
                actions.AddAttribute(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(15, "ChildContent", (RenderFragment)(label => label.AddContent(16, _localizer["Cancel"].Value)));
                actions.CloseComponent();
                actions.OpenComponent<MudButton>(18);
                actions.AddAttribute(19, "Color", Color.Success);
                actions.AddAttribute(20, "Variant", Variant.Filled);
                // With the form attribute, this button submits the form by id from outside it.
                actions.AddAttribute(21, "ButtonType", ButtonType.Submit);
                actions.AddAttribute(22, "form", FormId);
                // Evaluated on each render, and Validate re-renders after every field change.
                actions.AddAttribute(23, "Disabled", !_isValid);
                actions.AddAttribute(24, "ChildContent", (RenderFragment)(label => label.AddContent(25, _localizer["Confirm"].Value)));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            _context = new EditContext(Model);

            // Before the validator attaches there are no rules, so this sets _isValid to true and
            // the first render shows Confirm enabled.
            Validate();
            // Each change reported through the context by SectionView's inputs triggers a full
            // check.
            _context.OnFieldChanged += (sender, args) => { Validate(); };
        }

        /// <summary>
        /// Checks the whole model on every field change, so all messages surface together.
        /// It re-renders after validating: a field reports its change after its ValueChanged has
        /// already re-rendered the dialog, so the Confirm state would otherwise lag one edit behind.
        /// </summary>
        private void Validate()
        {
            // Returns true only when, after the validation request, no field has a message.
            _isValid = _context.Validate();
            StateHasChanged();
        }

        /// <summary>
        /// The validator attaches to the EditContext while the form first renders, so the up-front
        /// validation in OnInitialized finds no rules; this one sets the Confirm state and messages.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            // Without this guard, Validate's StateHasChanged would cause another after-render call
            // and an endless revalidation loop.
            if (firstRender)
            {
                Validate();
            }
        }

        private void Submit()
        {
            // Returns the very Model instance passed in as the result's data.
            MudDialog.Close(DialogResult.Ok(Model));
        }

        /// <summary>
        /// The caller gets a cancelled result without data.
        /// </summary>
        private void Cancel() => MudDialog.Cancel();
    }
}
