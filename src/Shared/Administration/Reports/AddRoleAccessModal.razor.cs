/*
 * Shows a MudBlazor dialog that edits a GiveAccessToRoleCommand (role, description and access
 * policy) and returns it to the caller on confirmation. The render tree is built by hand. The
 * dialog content holds an EditForm with a FluentValidationValidator and a grid of three fields.
 * The dialog actions hold Cancel and Confirm buttons. Every field change reruns validation through
 * the shared EditContext, which updates _isValid and so enables or disables Confirm. A valid
 * submit closes the dialog with the edited Model.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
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
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Commands;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Core.Enums;

namespace Welvevex.Matchreporting.Client.Shared.Administration.Reports
{
    public class AddRoleAccessModal : ComponentBase
    {
        [CascadingParameter]
        private MudDialogInstance MudDialog { get; set; }

        /// <summary>
        /// Defaults to a new command so OnInitialized always has a model for the EditContext; all
        /// field edits write into this same instance, which Submit hands back.
        /// </summary>
        [Parameter]
        public GiveAccessToRoleCommand Model { get; set; } = new();

        [Inject]
        private IStringLocalizer<AddRoleAccessModal> _localizer { get; set; }

        [Inject]
        private PageHistoryManager _pageHistory { get; set; }

        [Inject]
        private IJSRuntime _jsRuntime { get; set; }

        [Inject]
        private ILocalStorageService _localStorage { get; set; }

        [Inject]
        private ClientPreferenceManager _clientPreferenceManager { get; set; }

        [Inject]
        private HttpClient _httpClient { get; set; }

        [Inject]
        private IDialogService _dialogService { get; set; }

        [Inject]
        private ISnackbar _snackBar { get; set; }

        [Inject]
        private IAuthorizationService _authorizationService { get; set; }

        [Inject]
        private NavigationManager _navigationManager { get; set; }

        [Inject]
        private IFileStorageManager _fileManager { get; set; }

        [Inject]
        private IMediator _mediator { get; set; }

        /// <summary>
        /// Created in OnInitialized and shared by the EditForm and Validate; it must exist before
        /// the first render passes it to EditForm.
        /// </summary>
        private EditContext _context;
        /// <summary>
        /// Drives the Disabled state of the Confirm button.
        /// </summary>
        private bool _isValid;
        /// <summary>
        /// A GUID per component instance, so two open dialogs never share an id; it links the
        /// Confirm button, rendered outside the EditForm, to that form.
        /// </summary>
        private string FormId = Guid.NewGuid().ToString();

        /// <summary>
        /// Builds up the EditContext for our FluentValidationValidator.
        /// </summary>
        protected override void OnInitialized()
        {
            _context = new EditContext(Model);
            Validate();
            // Runs on every field edit, so the Confirm button's state follows the model as the
            // user types or picks a value.
            _context.OnFieldChanged += (sender, args) =>
            {
                Validate();
            };
        }

        /// <summary>
        /// The validator attaches to the EditContext while the form first renders, so the up-front
        /// validation in OnInitialized finds no rules; this one sets the Confirm state and messages.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            // Limited to the first render because Validate calls StateHasChanged; rendering again
            // brings another OnAfterRender, which would loop without this check.
            if (firstRender)
            {
                Validate();
            }
        }

        /// <summary>
        /// Checks whether the EditContext holds any validation errors
        /// and changes _isValid accordingly.
        /// </summary>
        private void Validate()
        {
            // EditContext.Validate runs the registered validators and returns true only when no
            // validation messages remain.
            _isValid = _context.Validate();
            // Re-renders so the Confirm button picks up the new _isValid value.
            StateHasChanged();
        }

        /// <summary>
        /// Closes the Modal and sends the Model to the dialog caller.
        /// Is called when the submit method is `OnValidSubmit`.
        /// </summary>
        private void Submit()
        {
            // The caller gets the command as the result's Data.
            MudDialog.Close(DialogResult.Ok(Model));
        }

        /// <summary>
        /// Closes the Modal and sends DialogResult.Cancel to the caller.
        /// </summary>
        private void Cancel()
        {
            MudDialog.Cancel();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)RenderDialogContent);
            builder.AddAttribute(2, "DialogActions", (RenderFragment)RenderDialogActions);
            builder.CloseComponent();
        }

        private void RenderDialogContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditForm>(0);
            builder.AddAttribute(1, "EditContext", _context);
            builder.AddAttribute(2, "id", FormId);
            // EditForm calls this only after validation passes, so Submit never sees an invalid
            // Model.
            builder.AddAttribute(3, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
            // The EditContext argument is ignored; the fields bind to Model directly.
            builder.AddAttribute(4, "ChildContent", (RenderFragment<EditContext>)(context => RenderFormFields));
            builder.CloseComponent();
        }

        private void RenderFormFields(RenderTreeBuilder builder)
        {
            // Has to sit inside the EditForm so it receives the cascaded EditContext and adds its
            // rules to it.
            builder.OpenComponent<FluentValidationValidator>(0);
            builder.CloseComponent();
            builder.OpenComponent<MudGrid>(1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(grid =>
            {
                // Sequences step by three because RenderItem uses sequence, sequence + 1 and
                // sequence + 2; the item at 3 takes 3 to 5, leaving 6 free for the next one.
                RenderItem(grid, 0, RenderRoleSelect);
                RenderItem(grid, 3, RenderDescriptionField);
                RenderItem(grid, 6, RenderAccessSelect);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps content in a MudItem spanning all 12 grid columns at every width (xs 12).
        /// </summary>
        private static void RenderItem(RenderTreeBuilder builder, int sequence, RenderFragment content)
        {
            builder.OpenComponent<MudItem>(sequence);
            builder.AddAttribute(sequence + 1, "xs", 12);
            builder.AddAttribute(sequence + 2, "ChildContent", content);
            builder.CloseComponent();
        }

        private void RenderRoleSelect(RenderTreeBuilder builder)
        {
            // Offers only these three MatchRole values, in this order.
            RenderSelect(builder, () => Model.Role, _localizer["Role"].Value, Model.Role,
                value => Model.Role = value,
                new[] { MatchRole.Home, MatchRole.Away, MatchRole.Referee });
        }

        private void RenderDescriptionField(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTextField<string>>(0);
            // The For expression ties the field to Model.Description in the EditContext, so
            // validation messages for that property show under it.
            builder.AddAttribute(1, "For", (Expression<Func<string>>)(() => Model.Description));
            builder.AddAttribute(2, "Label", _localizer["Description"].Value);
            builder.AddAttribute(3, "Value", Model.Description);
            builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.Description = value));
            builder.CloseComponent();
        }

        private void RenderAccessSelect(RenderTreeBuilder builder)
        {
            RenderSelect(builder, () => Model.Access, _localizer["Access"].Value, Model.Access,
                value => Model.Access = value,
                new[] { AccessPolicy.Full, AccessPolicy.Write, AccessPolicy.Read, AccessPolicy.None });
        }

        /// <summary>
        /// Shared by both selects. field links the select to validation, value shows the current
        /// choice and setValue writes the chosen option back to Model.
        /// </summary>
        private void RenderSelect<T>(RenderTreeBuilder builder, Expression<Func<T>> field, string label, T value, Action<T> setValue, IEnumerable<T> options)
        {
            builder.OpenComponent<MudSelect<T>>(0);
            builder.AddAttribute(1, "For", field);
            builder.AddAttribute(2, "Label", label);
            builder.AddAttribute(3, "Value", value);
            builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<T>(this, setValue));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(items =>
            {
                // Each option reuses sequences 6 to 9; the usual render-tree pattern for loops.
                foreach (var option in options)
                {
                    items.OpenComponent<MudSelectItem<T>>(6);
                    items.AddAttribute(7, "Value", option);
                    // The item text is the enum name run through the localizer, so
                    // AccessPolicy.Read looks up the key "Read".
                    items.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, _localizer[option.ToString()].Value)));
                    items.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        private void RenderDialogActions(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(3, _localizer["Cancel"].Value)));
            builder.CloseComponent();
            builder.OpenComponent<MudButton>(4);
            builder.AddAttribute(5, "Color", Color.Success);
            builder.AddAttribute(6, "Variant", Variant.Filled);
            // Stays disabled until the last Validate call found no errors.
            builder.AddAttribute(7, "Disabled", !_isValid);
            // The button is outside the EditForm. The HTML form attribute set to FormId makes the
            // browser submit that form, which runs EditForm's validation and then OnValidSubmit.
            builder.AddAttribute(8, "ButtonType", ButtonType.Submit);
            builder.AddAttribute(9, "form", FormId);
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(11, _localizer["Confirm"].Value)));
            builder.CloseComponent();
        }
    }
}
