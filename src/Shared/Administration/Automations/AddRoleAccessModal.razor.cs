/*
 * Shows a MudBlazor dialog for editing a GiveAccessToRoleCommand, with a role, a description and
 * an access policy, and returns that command when the user confirms. The render tree is built by
 * hand: the dialog content holds an EditForm that carries a FluentValidationValidator and three
 * grid items, and each input writes straight back into Model through its ValueChanged callback.
 * OnInitialized wraps Model in an EditContext and revalidates the whole model on every field
 * change. OnAfterRender validates once more after the validator has attached. The result of each
 * validation drives whether the Confirm button is enabled. A valid submit closes the dialog with
 * Model, and Cancel closes it with no result.
 */
using Blazored.FluentValidation;
using Blazored.LocalStorage;
using MudBlazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Welvevex.Matchreporting.Application.Features.Administration.Automations.Commands;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Core.Enums;
using System.Linq.Expressions;
using System.Net.Http;
using System;
using MediatR;

namespace Welvevex.Matchreporting.Client.Shared.Administration.Automations
{
    public class AddRoleAccessModal : ComponentBase
    {
        [Inject] private IStringLocalizer<AddRoleAccessModal> _localizer { get; set; }
        [Inject] private PageHistoryManager _pageHistory { get; set; }
        [Inject] private IJSRuntime _jsRuntime { get; set; }
        [Inject] private ILocalStorageService _localStorage { get; set; }
        [Inject] private ClientPreferenceManager _clientPreferenceManager { get; set; }
        [Inject] private HttpClient _httpClient { get; set; }
        [Inject] private IDialogService _dialogService { get; set; }
        [Inject] private ISnackbar _snackBar { get; set; }
        [Inject] private IAuthorizationService _authorizationService { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }
        [Inject] private IFileStorageManager _fileManager { get; set; }
        [Inject] private IMediator _mediator { get; set; }

        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }
        /// <summary>
        /// Edits are applied to this instance in place as the user types, so a caller that passes
        /// its own Model sees those edits even after Cancel.
        /// </summary>
        [Parameter] public GiveAccessToRoleCommand Model { get; set; } = new();
        private EditContext _context;
        private bool _isValid;
        /// <summary>
        /// A new id per dialog instance, so the Confirm button can point at this dialog's form even
        /// when several dialogs are open.
        /// </summary>
        private string FormId = Guid.NewGuid().ToString();

        /// <summary>
        /// Each fragment keeps its own set of sequence numbers, which are literal constants so the
        /// renderer can match elements across renders. DialogContent and DialogActions are separate
        /// fragments, so their numbers need only be unique within each.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)RenderDialogContent);
            builder.AddAttribute(72, "DialogActions", (RenderFragment)RenderDialogActions);
            builder.CloseComponent();
        }

        private void RenderDialogContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditForm>(2);
            builder.AddAttribute(3, "EditContext", _context);
            builder.AddAttribute(4, "id", FormId);
            // This fires only after the EditContext passes validation, so Submit never runs with a
            // model that fails the rules.
            builder.AddAttribute(5, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, () => Submit()));
            // The inner lambda ignores the editContext argument because the fields bind through
            // Model, and Model is the same object that _context wraps.
            builder.AddAttribute(6, "ChildContent", (RenderFragment<EditContext>)(editContext => form =>
            {
                // Connects the FluentValidation rules to the cascaded EditContext; without it,
                // _context.Validate() has no rules to apply.
                form.OpenComponent<FluentValidationValidator>(7);
                form.CloseComponent();
                form.OpenComponent<MudGrid>(9);
                form.AddAttribute(10, "ChildContent", (RenderFragment)RenderGridItems);
                form.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderGridItems(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudItem>(11);
            builder.AddAttribute(12, "xs", 12);
            builder.AddAttribute(13, "ChildContent", (RenderFragment)RenderRoleSelect);
            builder.CloseComponent();

            builder.OpenComponent<MudItem>(35);
            builder.AddAttribute(36, "xs", 12);
            builder.AddAttribute(37, "ChildContent", (RenderFragment)RenderDescriptionField);
            builder.CloseComponent();

            builder.OpenComponent<MudItem>(44);
            builder.AddAttribute(45, "xs", 12);
            builder.AddAttribute(46, "ChildContent", (RenderFragment)RenderAccessSelect);
            builder.CloseComponent();
        }

        private void RenderRoleSelect(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudSelect<MatchRole>>(14);
            // The For expression names Model.Role as the field, so validation messages for that
            // property appear under this select.
            builder.AddAttribute(15, "For", (Expression<Func<MatchRole>>)(() => Model.Role));
            builder.AddAttribute(16, "Label", _localizer["Role"].Value);
            builder.AddAttribute(17, "Value", Model.Role);
            builder.AddAttribute(18, "ValueChanged", EventCallback.Factory.Create<MatchRole>(this, value => { Model.Role = value; }));
            builder.AddAttribute(19, "ChildContent", (RenderFragment)(items =>
            {
                // The options are listed explicitly, so a new MatchRole value appears in the
                // dialog only after it is added here.
                RenderSelectItem(items, MatchRole.Home);
                RenderSelectItem(items, MatchRole.Away);
                RenderSelectItem(items, MatchRole.Referee);
            }));
            builder.CloseComponent();
        }

        private void RenderDescriptionField(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTextField<string>>(38);
            builder.AddAttribute(39, "For", (Expression<Func<string>>)(() => Model.Description));
            builder.AddAttribute(40, "Label", _localizer["Description"].Value);
            builder.AddAttribute(41, "Value", Model.Description);
            builder.AddAttribute(42, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { Model.Description = value; }));
            builder.CloseComponent();
        }

        private void RenderAccessSelect(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudSelect<AccessPolicy>>(47);
            builder.AddAttribute(48, "For", (Expression<Func<AccessPolicy>>)(() => Model.Access));
            builder.AddAttribute(49, "Label", _localizer["Access"].Value);
            builder.AddAttribute(50, "Value", Model.Access);
            builder.AddAttribute(51, "ValueChanged", EventCallback.Factory.Create<AccessPolicy>(this, value => { Model.Access = value; }));
            builder.AddAttribute(52, "ChildContent", (RenderFragment)(items =>
            {
                // Options appear in the order written, from Full down to None.
                RenderSelectItem(items, AccessPolicy.Full);
                RenderSelectItem(items, AccessPolicy.Write);
                RenderSelectItem(items, AccessPolicy.Read);
                RenderSelectItem(items, AccessPolicy.None);
            }));
            builder.CloseComponent();
        }

        private void RenderSelectItem<TValue>(RenderTreeBuilder builder, TValue value)
        {
            builder.OpenComponent<MudSelectItem<TValue>>(0);
            builder.AddAttribute(1, "Value", value);
            // The label is looked up with the enum name as the key; for example, AccessPolicy.Read
            // uses the key "Read".
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(item => item.AddContent(3, _localizer[value.ToString()].Value)));
            builder.CloseComponent();
        }

        private void RenderDialogActions(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(73);
            builder.AddAttribute(74, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddAttribute(75, "ChildContent", (RenderFragment)(button => button.AddContent(76, _localizer["Cancel"].Value)));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(78);
            builder.AddAttribute(79, "Color", Color.Success);
            builder.AddAttribute(80, "Variant", Variant.Filled);
            // This reflects _isValid as of the last render, and that value changes only in
            // Validate.
            builder.AddAttribute(81, "Disabled", !_isValid);
            // Confirm is rendered in DialogActions, outside the form element, so it submits
            // through the HTML form attribute set to FormId. That submit starts the EditForm's
            // validation and then, if the model is valid, OnValidSubmit.
            builder.AddAttribute(82, "ButtonType", ButtonType.Submit);
            builder.AddAttribute(83, "form", FormId);
            builder.AddAttribute(84, "ChildContent", (RenderFragment)(button => button.AddContent(85, _localizer["Confirm"].Value)));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            // The context has to exist before the first render because the EditForm receives it.
            // It is created only once, so assigning a new Model later still leaves it wrapping the
            // original instance.
            _context = new EditContext(Model);
            Validate();
            // Every field change validates the whole model, not just the field that changed, so
            // _isValid covers all the rules.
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
            // The dialog result carries the same Model instance that was edited, not a copy.
            MudDialog.Close(DialogResult.Ok(Model));
        }

        private void Cancel()
        {
            // Closes the dialog with a cancelled result; any edits already written into Model are
            // not reverted.
            MudDialog.Cancel();
        }
    }
}
