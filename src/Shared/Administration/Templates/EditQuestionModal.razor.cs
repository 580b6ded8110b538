/*
 * Shows a scrollable dialog that edits a QuestionModel through QuestionView inside an EditForm
 * with FluentValidation, followed by a ValidationSummary. OnInitialized builds an EditContext over
 * Model. After that, every reported field change revalidates the entire model and records the
 * outcome in _isValid. The Confirm button reads _isValid when rendered and submits the form by its
 * id from the dialog actions. A valid submit closes the dialog with Model as the Ok result, and
 * Cancel dismisses it without data.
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
    public class EditQuestionModal : ComponentBase
    {
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; } = default!;

        /// <summary>
        /// Must not be null when OnInitialized runs, since EditContext is constructed over it.
        /// </summary>
        [Parameter] public QuestionModel Model { get; set; } = default!;

        [Inject] private IStringLocalizer<EditQuestionModal> _localizer { get; set; } = default!;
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
        /// A per-instance id links the external Confirm button to this dialog's form only.
        /// </summary>
        private readonly string FormId = Guid.NewGuid().ToString();
        private EditContext _context = default!;
        /// <summary>
        /// False until the first Validate, then kept in step by every field change.
        /// </summary>
        private bool _isValid;

        /// <summary>
        /// Literal sequence numbers stay the same across renders so frames can be diffed; the
        /// numbers skipped do no harm.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudContainer>(2);
                // Keeps a long question editor within 85% of the viewport height. With overflow-y
                // set to scroll, the scrollbar shows even when the content fits.
                content.AddAttribute(3, "Style", "max-height: 85vh; overflow-y: scroll;");
                content.AddAttribute(4, "ChildContent", (RenderFragment)(container =>
                {
                    container.OpenComponent<EditForm>(5);
                    container.AddAttribute(6, "EditContext", _context);
                    container.AddAttribute(7, "id", FormId);
                    // Called only when the context validates cleanly at submit time, which guards
                    // Submit even if Confirm was enabled from stale state.
                    container.AddAttribute(8, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
                    container.AddAttribute(9, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                    {
                        // Registers with the cascaded EditContext during this first render; that
                        // is why the check in OnInitialized sees no rules.
                        form.OpenComponent<FluentValidationValidator>(10);
                        form.CloseComponent();
                        form.OpenComponent<QuestionView>(12);
                        form.AddAttribute(13, "Model", Model);
                        form.AddAttribute(14, "CanEdit", true);
                        form.CloseComponent();
                        // Lists every message in the context. Because Validate checks the whole
                        // model, errors for fields not yet touched also show here, below the
                        // editor and inside the scroll area.
                        form.OpenComponent<ValidationSummary>(16);
                        form.CloseComponent();
                    }));
                    container.CloseComponent();
                }));
                content.CloseComponent();
            }));
            builder.AddAttribute(17, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(18);
                actions.AddAttribute(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(20, "ChildContent", (RenderFragment)(label => label.AddContent(21, _localizer["Cancel"].Value)));
                actions.CloseComponent();
                actions.OpenComponent<MudButton>(23);
                actions.AddAttribute(24, "Color", Color.Success);
                actions.AddAttribute(25, "Variant", Variant.Filled);
                // Submit type plus the form attribute below make the browser submit the form with
                // that id, although this button lives outside it.
                actions.AddAttribute(26, "ButtonType", ButtonType.Submit);
                actions.AddAttribute(27, "Disabled", !_isValid);
                actions.AddAttribute(28, "form", FormId);
                actions.AddAttribute(29, "ChildContent", (RenderFragment)(label => label.AddContent(30, _localizer["Confirm"].Value)));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            _context = new EditContext(Model);

            // No validator exists yet, so this call sees no messages and sets _isValid to true.
            // Confirm is therefore briefly enabled until OnAfterRender revalidates.
            Validate();
            // Field changes that QuestionView's inputs report through the context trigger a full
            // revalidation.
            _context.OnFieldChanged += (sender, args) => { Validate(); };
        }

        /// <summary>
        /// Validates the full model each time, so messages appear for all fields, including
        /// untouched ones.
        /// It re-renders after validating: a field reports its change after its ValueChanged has
        /// already re-rendered the dialog, so the Confirm state would otherwise lag one edit behind.
        /// </summary>
        private void Validate()
        {
            // Raises the validation request and returns true only if the message store then holds
            // nothing for any field.
            _isValid = _context.Validate();
            StateHasChanged();
        }

        /// <summary>
        /// The validator attaches to the EditContext while the form first renders, so the up-front
        /// validation in OnInitialized finds no rules; this one sets the Confirm state and messages.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            // Guarded so that the StateHasChanged in Validate, which causes another after-render
            // pass, does not revalidate in a loop.
            if (firstRender)
            {
                Validate();
            }
        }

        private void Submit()
        {
            // The result carries the same Model object the caller supplied.
            MudDialog.Close(DialogResult.Ok(Model));
        }

        /// <summary>
        /// The caller receives a cancelled result with no data.
        /// </summary>
        private void Cancel() => MudDialog.Cancel();
    }
}
