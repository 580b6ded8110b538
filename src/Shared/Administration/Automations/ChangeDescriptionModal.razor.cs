/*
 * Edits the Name and Description of a ChangeDescriptionCommand in a dialog and returns the edited
 * command. OnInitialized builds an EditContext over Model and revalidates on every field change,
 * and OnAfterRender validates once more after the first render. Each validation updates _isValid,
 * which enables or disables Confirm. Confirm sits outside the form but submits it through a
 * matching form id, and only a valid submit closes the dialog with the model.
 */
using System;
using System.Linq.Expressions;
using System.Net.Http;
using Blazored.FluentValidation;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Administration.Automations.Commands;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;

namespace Welvevex.Matchreporting.Client.Shared.Administration.Automations
{
    public class ChangeDescriptionModal : ComponentBase
    {
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<EditForm>(2);
                // The form gets the component's own EditContext instead of Model. That way the
                // field-change events that Validate subscribes to come from the same context the
                // fields report to.
                content.AddAttribute(3, "EditContext", _context);
                content.AddAttribute(4, "id", "changedescription");
                content.AddAttribute(5, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
                content.AddAttribute(6, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    // FluentValidationValidator hooks into the cascaded EditContext when it
                    // renders. Until then, _context.Validate has no rules to apply.
                    form.OpenComponent<FluentValidationValidator>(7);
                    form.CloseComponent();

                    form.OpenComponent<MudGrid>(8);
                    form.AddAttribute(9, "ChildContent", (RenderFragment)(grid =>
                    {
                        // The For expression tells the text field which property its validation
                        // messages belong to. The setter writes the typed value straight into
                        // Model.
                        AddTextField(grid, 10, () => Model.Name, "Name", Model.Name, value => Model.Name = value);
                        AddTextField(grid, 11, () => Model.Description, "Description", Model.Description, value => Model.Description = value);
                    }));
                    form.CloseComponent();
                }));
                content.CloseComponent();
            }));
            builder.AddAttribute(12, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(13);
                actions.AddAttribute(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(15, "ChildContent", (RenderFragment)(button => button.AddContent(16, (string)_localizer["Cancel"])));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(17);
                actions.AddAttribute(18, "Color", Color.Success);
                actions.AddAttribute(19, "Variant", Variant.Filled);
                // This reads _isValid from the most recent Validate call. StateHasChanged inside
                // Validate keeps the flag current on screen.
                actions.AddAttribute(20, "Disabled", !_isValid);
                actions.AddAttribute(21, "ButtonType", ButtonType.Submit);
                // The dialog actions render outside the form element, so this HTML form attribute
                // ties the button to the form by id. It must stay equal to the "changedescription"
                // id set on the EditForm, or Confirm will not submit.
                actions.AddAttribute(22, "form", "changedescription");
                actions.AddAttribute(23, "ChildContent", (RenderFragment)(button => button.AddContent(24, (string)_localizer["Confirm"])));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The region keeps the inner sequence numbers, 0 to 7, local, so both fields can share
        /// this helper under different outer numbers.
        /// </summary>
        private void AddTextField(RenderTreeBuilder builder, int sequence, Expression<Func<string>> field, string label, string value, Action<string> setValue)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudItem>(0);
            builder.AddAttribute(1, "xs", 12);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudTextField<string>>(3);
                item.AddAttribute(4, "For", field);
                item.AddAttribute(5, "Label", (string)_localizer[label]);
                item.AddAttribute(6, "Value", value);
                // The callback's receiver is this component, so the dialog re-renders after each
                // value change.
                item.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
                item.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        protected override void OnInitialized()
        {
            // The context is bound to the Model instance present at initialization. A Model
            // parameter assigned later would not be tracked.
            _context = new EditContext(Model);
            Validate();
            // This handler runs on every field change for the whole life of the component,
            // recomputing _isValid after each edit.
            _context.OnFieldChanged += (sender, args) => Validate();
        }

        private EditContext _context;
        private bool _isValid;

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
            // This runs only from OnValidSubmit, so the returned command has passed the
            // validator's rules at the moment of submitting.
            MudDialog.Close(DialogResult.Ok(Model));
        }

        private void Cancel() => MudDialog.Cancel();

        [Inject] private IStringLocalizer<ChangeDescriptionModal> _localizer { get; set; }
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
        [Inject] private MediatR.IMediator _mediator { get; set; }

        [Parameter] public ChangeDescriptionCommand Model { get; set; } = new ChangeDescriptionCommand();
    }
}
