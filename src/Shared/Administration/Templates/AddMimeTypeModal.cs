/*
 * Shows a MudBlazor dialog that asks for one required text value, a MIME type by its label, and
 * hands it back to whoever opened the dialog. BuildRenderTree builds the markup by hand: a
 * scrollable container holding a form with a single text field bound to Model, followed by Cancel
 * and Confirm buttons. Each edit updates Model, and the form reports its validity into _isValid,
 * which enables or disables Confirm. Submit validates the captured form again and closes the
 * dialog with Model as an Ok result, while Cancel closes it without a value.
 */
namespace Welvevex.Matchreporting.Client.Shared.Administration.Templates
{
    using global::MudBlazor;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.Extensions.Localization;
    using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
    using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
    using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
    using System;
    using System.Net.Http;
    using Blazored.LocalStorage;
    using MediatR;
    using Microsoft.JSInterop;

    public class AddMimeTypeModal : ComponentBase
    {
        /// <summary>
        /// Supplies the field label and both button captions, looked up by the keys "MimeType",
        /// "Cancel" and "Confirm".
        /// </summary>
        [Inject] 
        private IStringLocalizer<AddMimeTypeModal> _localizer { get; set; } = default!;
        /// <summary>
        /// Cascaded by the hosting dialog, so Submit and Cancel only work when this component is
        /// opened as a dialog.
        /// </summary>
        [CascadingParameter]
        private MudDialogInstance MudDialog { get; set; } = default!;
        /// <summary>
        /// Validation runs again here even though Confirm is only enabled when the form is valid.
        /// The dialog closes only on success, otherwise it stays open. _form is set by the
        /// reference capture during rendering, which happens before any button can be clicked.
        /// </summary>
        private async void Submit()
        {
            await _form!.Validate();
            if (_form.IsValid)
            {
                MudDialog.Close(DialogResult.Ok(Model));
            }
        }

        /// <summary>
        /// Closes the dialog with a cancelled result, so the caller gets no value.
        /// </summary>
        void Cancel() => MudDialog.Cancel();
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
        /// A new Guid per instance keeps the form's id attribute distinct if several of these
        /// dialogs are rendered at once.
        /// </summary>
        private string FormId { get; set; } = Guid.NewGuid().ToString();
        
        private MudForm? _form;
        /// <summary>
        /// Mirrors the form's validity and drives the Disabled state of the confirm button.
        /// </summary>
        private bool _isValid;
        
        /// <summary>
        /// Holds the typed text and is the value returned on confirm. It starts null, so the
        /// required field starts empty and invalid.
        /// </summary>
        public string? Model;

        /// <summary>
        /// Each sequence number marks a fixed source position for Blazor's diffing, so the numbers
        /// must stay constant and unique within this method. Numbers 28 to 30 follow 27 instead of
        /// renumbering the existing ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudContainer>(2);
                content.AddAttribute(3, "Style", "max-height: 85vh; overflow-y: scroll;");
                content.AddAttribute(4, "ChildContent", (RenderFragment)(container =>
                {
                    container.OpenComponent<MudForm>(5);
                    container.AddAttribute(6, "Model", Model);
                    container.AddAttribute(7, "id", FormId);
                    // Bound to IsValid, so the form's own change of validity re-renders this
                    // dialog and the confirm button follows the value as it is typed.
                    container.AddAttribute(28, "IsValid", _isValid);
                    // Creating the callback against this component makes it re-render after the
                    // value is stored.
                    container.AddAttribute(29, "IsValidChanged", EventCallback.Factory.Create<bool>(this, (bool value) => _isValid = value));
                    container.AddAttribute(8, "ChildContent", (RenderFragment)(form =>
                    {
                        form.OpenComponent<MudTextField<string>>(9);
                        form.AddAttribute(10, "Required", true);
                        form.AddAttribute(11, "Label", (string)_localizer["MimeType"]);
                        form.AddAttribute(12, "Value", Model);
                        // Immediate, so the form validates each keystroke, not only on leaving the field.
                        form.AddAttribute(30, "Immediate", true);
                        // Writes each change straight into Model, so Submit returns whatever the
                        // field currently shows.
                        form.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => Model = value));
                        form.CloseComponent();
                    }));
                    // Captures the rendered MudForm so Submit can query its validation state.
                    container.AddComponentReferenceCapture(14, value => _form = (MudForm)value);
                    container.CloseComponent();
                }));
                content.CloseComponent();
            }));
            builder.AddAttribute(15, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(16);
                actions.AddAttribute(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(18, "ChildContent", (RenderFragment)(button =>
                {
                    button.AddContent(19, (string)_localizer["Cancel"]);
                }));
                actions.CloseComponent();
                // Plain whitespace between the two buttons. It does not affect how the buttons
                // behave.
                actions.AddMarkupContent(20, "\r\n        ");
                actions.OpenComponent<MudButton>(21);
                actions.AddAttribute(22, "Color", Color.Success);
                actions.AddAttribute(23, "Variant", Variant.Filled);
                // _isValid starts false, so the confirm button starts disabled until the form
                // reports itself valid.
                actions.AddAttribute(24, "Disabled", !_isValid);
                actions.AddAttribute(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                actions.AddAttribute(26, "ChildContent", (RenderFragment)(button =>
                {
                    button.AddContent(27, (string)_localizer["Confirm"]);
                }));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
