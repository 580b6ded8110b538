/*
 * Shows a dialog that edits a PredicateModel for a given question. It places PredicateView inside
 * an EditForm that uses FluentValidation. OnInitialized wraps Model in an EditContext and
 * subscribes to its field changes. Each change reruns validation over the whole model and stores
 * the result in _isValid, which the next render reads to enable or disable Confirm. Confirm sits
 * in the dialog actions, outside the form, and submits that form through the shared FormId. A
 * valid submit closes the dialog with Model as the Ok result, while Cancel closes it as cancelled.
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
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Predicates;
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
    public class EditPredicateModal : ComponentBase
    {
        /// <summary>
        /// MudBlazor cascades this instance to content shown through its dialog service, and Submit
        /// and Cancel use it to close the dialog.
        /// </summary>
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; } = default!;

        /// <summary>
        /// Must be set before OnInitialized, because the EditContext is built over it there and
        /// EditContext rejects a null model.
        /// </summary>
        [Parameter] public PredicateModel Model { get; set; } = default!;
        /// <summary>
        /// Only passed through to PredicateView; this class does not read it.
        /// </summary>
        [Parameter] public QuestionModel Question { get; set; } = default!;

        [Inject] private IStringLocalizer<EditPredicateModal> _localizer { get; set; } = default!;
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
        /// A new Guid for each instance ties the Confirm button to this dialog's form, so two open
        /// dialogs cannot submit each other's forms.
        /// </summary>
        private readonly string FormId = Guid.NewGuid().ToString();
        private EditContext _context = default!;
        /// <summary>
        /// Starts false and is rewritten by each Validate call.
        /// </summary>
        private bool _isValid;

        /// <summary>
        /// Sequence numbers are fixed literals for each position, so the renderer can match frames
        /// between renders; gaps in the numbering are harmless.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<EditForm>(2);
                content.AddAttribute(3, "EditContext", _context);
                content.AddAttribute(4, "id", FormId);
                // Fires only when the EditContext validates on submit, so Submit is not reached
                // with messages present, even if the button's state is stale.
                content.AddAttribute(5, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
                content.AddAttribute(6, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    // Picks up the EditContext cascaded by EditForm and hooks its validation
                    // requests while this render runs.
                    form.OpenComponent<FluentValidationValidator>(7);
                    form.CloseComponent();
                    form.OpenComponent<PredicateView>(9);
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
                actions.AddAttribute(16, "ChildContent", (RenderFragment)(label => label.AddContent(17, _localizer["Cancel"].Value)));
                actions.CloseComponent();
                actions.OpenComponent<MudButton>(19);
                actions.AddAttribute(20, "Color", Color.Success);
                actions.AddAttribute(21, "Variant", Variant.Filled);
                // The Submit type together with the HTML form attribute lets the browser submit
                // the form by id, although the button is outside the form element.
                actions.AddAttribute(22, "ButtonType", ButtonType.Submit);
                actions.AddAttribute(23, "form", FormId);
                // Read at render time; Validate re-renders the dialog, so the button follows
                // _isValid after every field change.
                actions.AddAttribute(24, "Disabled", !_isValid);
                actions.AddAttribute(25, "ChildContent", (RenderFragment)(label => label.AddContent(26, _localizer["Confirm"].Value)));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            // Validate here runs before any validator is attached, so it finds no messages and
            // sets _isValid to true. The first render therefore shows Confirm enabled until
            // OnAfterRender checks again.
            _context = new EditContext(Model);

            Validate();
            // Subscribed after the initial check; edits that PredicateView's inputs report through
            // the context land here.
            _context.OnFieldChanged += (sender, args) => { Validate(); };
        }

        /// <summary>
        /// Runs the whole model's rules, not just the changed field, so every message shows as soon
        /// as any field changes.
        /// It re-renders after validating: a field reports its change after its ValueChanged has
        /// already re-rendered the dialog, so the Confirm state would otherwise lag one edit behind.
        /// </summary>
        private void Validate()
        {
            // Validate raises the validation request, lets the validator fill its message store,
            // and returns true only when no field has a message.
            _isValid = _context.Validate();
            StateHasChanged();
        }

        /// <summary>
        /// The validator attaches to the EditContext while the form first renders, so the up-front
        /// validation in OnInitialized finds no rules; this one sets the Confirm state and messages.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            // Without this guard, the StateHasChanged inside Validate would trigger another
            // after-render call, which would validate again, endlessly.
            if (firstRender)
            {
                Validate();
            }
        }

        private void Submit()
        {
            // Hands back the same Model instance that was passed in, as the result's data.
            MudDialog.Close(DialogResult.Ok(Model));
        }

        /// <summary>
        /// Closes with a cancelled DialogResult, so the caller gets no data.
        /// </summary>
        private void Cancel() => MudDialog.Cancel();
    }
}
