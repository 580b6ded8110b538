/*
 * A dialog for editing a download item's title, description, category and access roles, built in
 * code rather than markup. OnInitialized creates an EditContext over Model, and every field change
 * revalidates it. The result sets the _isValid flag that enables the OK button. OK sits in the
 * dialog's action area outside the EditForm and submits it through a shared form id. A valid
 * submit sends Model through the mediator and closes the dialog with the returned data on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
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
using Welvevex.Matchreporting.Application.Features.Clubcenter.Commands;
using Welvevex.Matchreporting.Application.Features.Clubcenter.Models;
using Welvevex.Matchreporting.Client.Extensions;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Core.Enums;
using MediatR;

namespace Welvevex.Matchreporting.Client.Shared.Clubcenter
{
    public class ChangeDetailsModal : ComponentBase
    {
        #region injections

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

        [Inject] private IStringLocalizer<ChangeDetailsModal> _localizer { get; set; }

        #endregion

        /// <summary>
        /// Cascaded by the dialog host; Submit and Cancel close the dialog through it, so the
        /// component only works when opened as a dialog.
        /// </summary>
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }

        /// <summary>
        /// Model is both the object being edited and the command that is sent, so the field
        /// bindings write straight into what Submit sends. The default instance gives the
        /// EditContext a non-null model when no parameter is passed.
        /// </summary>
        [Parameter] public ChangeDownloadItemDetailsCommand Model { get; set; } = new();

        /// <summary>
        /// Source list for the category autocomplete; SearchCategories filters it and returns it
        /// whole on a blank search.
        /// </summary>
        [Parameter] public IEnumerable<string> Categories { get; set; }

        private EditContext _context;
        /// <summary>
        /// Written only by Validate; drives the OK button's Disabled state and the Enter-key check.
        /// </summary>
        private bool _isValid;
        /// <summary>
        /// Unique per dialog instance, so the OK button rendered in DialogActions can target this
        /// EditForm through the HTML form attribute even though it is not inside it.
        /// </summary>
        private string FormId = Guid.NewGuid().ToString();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)BuildDialogContent);
            builder.AddAttribute(2, "DialogActions", (RenderFragment)BuildDialogActions);
            builder.CloseComponent();
        }

        private void BuildDialogContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditForm>(0);
            builder.AddAttribute(1, "EditContext", _context);
            builder.AddAttribute(2, "id", FormId);
            // OnValidSubmit fires only after the EditContext validates successfully, so Submit
            // itself does not check validity.
            builder.AddAttribute(3, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, new Action(Submit)));
            // The edit context argument is ignored; all fields bind to Model directly and share
            // _context through the EditForm.
            builder.AddAttribute(4, "ChildContent", (RenderFragment<EditContext>)(editContext => BuildFormContent));
            builder.CloseComponent();
        }

        private void BuildFormContent(RenderTreeBuilder builder)
        {
            // The validator takes the EditContext cascaded by the EditForm, so it must render
            // inside it to supply the rules that _context.Validate runs.
            builder.OpenComponent<FluentValidationValidator>(0);
            builder.CloseComponent();

            // AddTextField uses sequence through sequence + 5, so the title takes 10 to 15 and the
            // description 20 to 25, clear of the autocomplete at 30.
            AddTextField(builder, 10, _localizer["Title"].Value, () => Model.Title, Model.Title, value => Model.Title = value);
            AddTextField(builder, 20, _localizer["Description"].Value, () => Model.Description, Model.Description, value => Model.Description = value);

            builder.OpenComponent<MudAutocomplete<string>>(30);
            builder.AddAttribute(31, "Label", _localizer["Category"].Value);
            builder.AddAttribute(32, "For", (Expression<Func<string>>)(() => Model.Category));
            // Filtering runs in memory over Categories; the cancellation token is not used.
            builder.AddAttribute(33, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<string>>>(SearchCategories));
            // With these flags, clearing the text clears the value, and typed text that matches no
            // category is still kept as the value.
            builder.AddAttribute(34, "ResetValueOnEmptyText", true);
            builder.AddAttribute(35, "CoerceText", true);
            builder.AddAttribute(36, "CoerceValue", true);
            builder.AddAttribute(37, "Value", Model.Category);
            builder.AddAttribute(38, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.Category = value));
            builder.CloseComponent();

            builder.OpenComponent<MudSelect<DownloadItemAccessRole>>(40);
            // Each option shows the localized text for its enum name, so Club is displayed as the
            // localized "Club" entry.
            builder.AddAttribute(41, "ToStringFunc", new Func<DownloadItemAccessRole, string>(p => _localizer[p.ToString()].Value));
            builder.AddAttribute(42, "Label", _localizer["Access"].Value);
            builder.AddAttribute(43, "MultiSelection", true);
            // Model.AccessRoles is replaced as a whole on change, not changed in place, so the
            // model always holds the select's current set. The select has no For expression, so
            // the change is signalled here to revalidate.
            builder.AddAttribute(44, "SelectedValues", Model.AccessRoles);
            builder.AddAttribute(45, "SelectedValuesChanged", EventCallback.Factory.Create<IEnumerable<DownloadItemAccessRole>>(this, values => { Model.AccessRoles = values; _context.NotifyFieldChanged(FieldIdentifier.Create(() => Model.AccessRoles)); }));
            builder.AddAttribute(46, "ChildContent", (RenderFragment)BuildAccessRoleItems);
            builder.CloseComponent();

            // Shows the access-role errors that the select cannot show for lack of a For
            // expression.
            builder.OpenComponent<ValidationMessage<IEnumerable<DownloadItemAccessRole>>>(50);
            builder.AddAttribute(51, "For", (Expression<Func<IEnumerable<DownloadItemAccessRole>>>)(() => Model.AccessRoles));
            builder.CloseComponent();
        }

        /// <summary>
        /// Takes six sequence numbers starting at sequence, so callers must space their calls at
        /// least six apart to keep the render tree's sequence numbers unique.
        /// </summary>
        private void AddTextField(RenderTreeBuilder builder, int sequence, string label, Expression<Func<string>> field, string value, Action<string> setValue)
        {
            builder.OpenComponent<MudTextField<string>>(sequence);
            builder.AddAttribute(sequence + 1, "Label", label);
            builder.AddAttribute(sequence + 2, "Variant", Variant.Text);
            builder.AddAttribute(sequence + 3, "For", field);
            builder.AddAttribute(sequence + 4, "Value", value);
            builder.AddAttribute(sequence + 5, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.CloseComponent();
        }

        /// <summary>
        /// Sequences step by 2 because each item uses sequence and sequence + 1.
        /// </summary>
        private void BuildAccessRoleItems(RenderTreeBuilder builder)
        {
            AddAccessRoleItem(builder, 0, DownloadItemAccessRole.Club);
            AddAccessRoleItem(builder, 2, DownloadItemAccessRole.Everyone);
            AddAccessRoleItem(builder, 4, DownloadItemAccessRole.Association);
        }

        private static void AddAccessRoleItem(RenderTreeBuilder builder, int sequence, DownloadItemAccessRole role)
        {
            builder.OpenComponent<MudSelectItem<DownloadItemAccessRole>>(sequence);
            builder.AddAttribute(sequence + 1, "Value", role);
            builder.CloseComponent();
        }

        private void BuildDialogActions(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(Cancel)));
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, _localizer["Cancel"].Value)));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(10);
            builder.AddAttribute(11, "Variant", Variant.Filled);
            builder.AddAttribute(12, "Color", Color.Primary);
            builder.AddAttribute(13, "ButtonType", ButtonType.Submit);
            // Reflects the last Validate result; a rerender is needed for a change to show, which
            // Validate requests.
            builder.AddAttribute(14, "Disabled", !_isValid);
            builder.AddAttribute(15, "form", FormId);
            builder.AddAttribute(16, "Class", "px-10");
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(content => content.AddContent(0, _localizer["Ok"].Value)));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            // The context must exist before Validate runs, because Validate calls
            // _context.Validate. The handler is attached afterwards, so this first check is not
            // repeated by a change event.
            _context = new EditContext(Model);
            Validate();
            // Every field change revalidates the whole model rather than just that field, so
            // _isValid always covers all fields.
            _context.OnFieldChanged += (sender, args) => { Validate(); };
        }

        /// <summary>
        /// The validator attaches to the EditContext while the form first renders, so the up-front
        /// validation in OnInitialized finds no rules; this one sets the OK state and messages.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                Validate();
            }
        }

        private void Validate()
        {
            // Runs all registered validators, updates the validation messages and stores the
            // overall result.
            _isValid = _context.Validate();
            // Requests a rerender so the OK button's Disabled state follows the new result.
            StateHasChanged();
        }

        private Task<IEnumerable<string>> SearchCategories(string value, CancellationToken token)
        {
            // A null, empty or whitespace query returns every category.
            if (string.IsNullOrWhiteSpace(value))
                return Task.FromResult(Categories);

            // Case-insensitive substring match; for example, a query of "BALL" matches "Football"
            // and "Handball".
            return Task.FromResult(Categories.Where(p => p.Contains(value, StringComparison.InvariantCultureIgnoreCase)));
        }

        /// <summary>
        /// Sends the edited Model through the mediator. PublishResult shows the outcome in a
        /// snackbar and reports success. On success the dialog closes with result.Data; on failure
        /// it stays open so the user can correct the input.
        /// </summary>
        private async void Submit()
        {
            var result = await _mediator.Send(Model);
            if (_snackBar.PublishResult(result))
            {
                MudDialog.Close(DialogResult.Ok(result.Data));
            }
        }

        private void Cancel()
        {
            // Closes the dialog with a cancelled result and sends nothing.
            MudDialog.Cancel();
        }

        private void OnKeyPress_Enter(KeyboardEventArgs args)
        {
            // Only the Enter key acts, compared ignoring case; every other key is ignored.
            if (args.Key.Equals("Enter", StringComparison.InvariantCultureIgnoreCase))
            {
                // Uses the last validation result, so a form known to be invalid is never sent
                // this way.
                if (_isValid)
                {
                    Submit();
                }
            }
        }
    }
}
