/*
 * Shows a dialog for creating a downloadable item: a form collects title, description, category,
 * access roles, file name and a chosen file into a CreateDownloadItemCommand, and OK sends that
 * command through MediatR. The render tree is built by hand, with AddTextField and AddSelectItem
 * emitting repeated controls at sequence numbers chosen by the caller. OnInitialized sets the
 * default roles and creates the EditContext over Model, and each field change on it, including
 * those raised by hand after the role select or the file picker, reruns Validate, whose result
 * enables or disables OK. Submit closes the dialog with the response data only when the snackbar
 * extension reports success, while Cancel closes it without a result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using Blazored.FluentValidation;
using Blazored.LocalStorage;
using Welvevex.Matchreporting.Application.Features.Clubcenter.Commands;
using Welvevex.Matchreporting.Core.Enums;
using Welvevex.Matchreporting.Client.Extensions;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using MediatR;

namespace Welvevex.Matchreporting.Client.Shared.Clubcenter
{
    public class CreateItemModal : ComponentBase
    {
        #region Parameters
        [Parameter]
        public CreateDownloadItemCommand Model { get; set; } = new CreateDownloadItemCommand();

        /// <summary>
        /// Supplied by the enclosing MudBlazor dialog service; Submit and Cancel close the dialog
        /// through it.
        /// </summary>
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }

        /// <summary>
        /// Source list for the category autocomplete; SearchCategories enumerates it, so it must be
        /// set before any search runs.
        /// </summary>
        [Parameter]
        public IEnumerable<string> Categories { get; set; }



        #endregion

        #region Injections

        [Inject] private IStringLocalizer<CreateItemModal> _localizer { get; set; }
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
        #endregion

        #region Properties

        #endregion

        #region Data


        #endregion

        #region Layout

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The dialog gets two fragments: the form as DialogContent and the Cancel/OK buttons
            // as DialogActions, which sit outside the EditForm.
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", new RenderFragment(dialogContent =>
            {
                dialogContent.OpenComponent<EditForm>(2);
                // Passing _context rather than Model means the form, the validator and Validate
                // all share one EditContext, so messages shown and _isValid agree.
                dialogContent.AddAttribute(3, "EditContext", _context);
                dialogContent.AddAttribute(4, "id", FormId);
                dialogContent.AddAttribute(5, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
                dialogContent.AddAttribute(6, "ChildContent", new RenderFragment<EditContext>(context => form =>
                {
                    // Attaches the FluentValidation rules for Model to the cascaded EditContext;
                    // without it _context.Validate() has no rules and reports the form valid.
                    form.OpenComponent<FluentValidationValidator>(7);
                    form.CloseComponent();

                    // AddTextField uses six consecutive sequence numbers, so Title at 9 takes 9 to
                    // 14 and Description starts at 16 without overlap.
                    AddTextField(form, 9, _localizer["Title"].Value, () => Model.Title, Model.Title, value => Model.Title = value);
                    AddTextField(form, 16, _localizer["Description"].Value, () => Model.Description, Model.Description, value => Model.Description = value);

                    form.OpenComponent<MudAutocomplete<string>>(23);
                    form.AddAttribute(24, "Label", _localizer["Category"].Value);
                    form.AddAttribute(25, "For", (Expression<Func<string>>)(() => Model.Category));
                    // The autocomplete calls SearchCategories for every typed text, and its result
                    // becomes the suggestion list.
                    form.AddAttribute(26, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<string>>>(SearchCategories));
                    form.AddAttribute(27, "ResetValueOnEmptyText", true);
                    form.AddAttribute(28, "CoerceText", true);
                    // With CoerceValue, text not found in Categories still becomes Model.Category,
                    // so a new category can be typed; clearing the text resets it because of
                    // ResetValueOnEmptyText.
                    form.AddAttribute(29, "CoerceValue", true);
                    form.AddAttribute(30, "Value", Model.Category);
                    form.AddAttribute(31, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.Category = value));
                    form.CloseComponent();

                    form.OpenComponent<MudSelect<DownloadItemAccessRole>>(33);
                    form.AddAttribute(34, "ToStringFunc", new Func<DownloadItemAccessRole, string>(p => _localizer[p.ToString()].Value));
                    form.AddAttribute(35, "Label", _localizer["Access"].Value);
                    form.AddAttribute(36, "MultiSelection", true);
                    form.AddAttribute(37, "SelectedValues", Model.AccessRoles);
                    // The select has no For expression, so the change is signalled here to revalidate.
                    form.AddAttribute(38, "SelectedValuesChanged", EventCallback.Factory.Create<IEnumerable<DownloadItemAccessRole>>(this, values => { Model.AccessRoles = values; _context.NotifyFieldChanged(FieldIdentifier.Create(() => Model.AccessRoles)); }));
                    form.AddAttribute(39, "ChildContent", new RenderFragment(items =>
                    {
                        AddSelectItem(items, 40, DownloadItemAccessRole.Club);
                        AddSelectItem(items, 43, DownloadItemAccessRole.Everyone);
                        AddSelectItem(items, 46, DownloadItemAccessRole.Association);
                    }));
                    form.CloseComponent();

                    // Shows the AccessRoles messages beneath the select, bound to the same Model
                    // property the validator checks.
                    form.OpenComponent<ValidationMessage<IEnumerable<DownloadItemAccessRole>>>(49);
                    form.AddAttribute(50, "For", (Expression<Func<IEnumerable<DownloadItemAccessRole>>>)(() => Model.AccessRoles));
                    form.CloseComponent();

                    // Anything typed here is overwritten by the file name when a file is picked in
                    // FileSelected.
                    AddTextField(form, 52, _localizer["Filename"].Value, () => Model.Filename, Model.Filename, value => Model.Filename = value);

                    form.OpenComponent<MudFileUpload<IBrowserFile>>(59);
                    // A single IBrowserFile is delivered per selection, and FileSelected copies
                    // its details into Model.
                    form.AddAttribute(60, "FilesChanged", EventCallback.Factory.Create<IBrowserFile>(this, FileSelected));
                    form.AddAttribute(61, "ActivatorContent", new RenderFragment(button =>
                    {
                        button.OpenComponent<MudButton>(62);
                        button.AddAttribute(64, "Variant", Variant.Filled);
                        button.AddAttribute(65, "Color", Color.Primary);
                        button.AddAttribute(66, "StartIcon", Icons.Material.Filled.CloudUpload);
                        button.AddAttribute(68, "ChildContent", new RenderFragment(text =>
                        {
                            text.AddContent(69, _localizer["Browse"].Value);
                        }));
                        button.CloseComponent();
                    }));
                    form.CloseComponent();
                }));
                dialogContent.CloseComponent();
            }));
            builder.AddAttribute(70, "DialogActions", new RenderFragment(actions =>
            {
                actions.OpenComponent<MudButton>(71);
                actions.AddAttribute(72, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(73, "ChildContent", new RenderFragment(text =>
                {
                    text.AddContent(74, _localizer["Cancel"].Value);
                }));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(76);
                actions.AddAttribute(77, "Variant", Variant.Filled);
                actions.AddAttribute(78, "Color", Color.Primary);
                // Because this button is outside the EditForm, the HTML form attribute set to
                // FormId is what ties it to the form and triggers OnValidSubmit.
                actions.AddAttribute(79, "ButtonType", ButtonType.Submit);
                // OK stays disabled until Validate has found no messages, so an invalid command
                // cannot be submitted from this button.
                actions.AddAttribute(80, "Disabled", !_isValid);
                actions.AddAttribute(81, "form", FormId);
                actions.AddAttribute(82, "Class", "px-10");
                actions.AddAttribute(83, "ChildContent", new RenderFragment(text =>
                {
                    text.AddContent(84, _localizer["Ok"].Value);
                }));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits a bound MudTextField at sequence through sequence + 5; the For expression lets the
        /// field show its own validation messages and raise field changes on the EditContext.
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
        /// Uses sequence and sequence + 1, which is why the three roles are placed at 40, 43 and
        /// 46.
        /// </summary>
        private static void AddSelectItem(RenderTreeBuilder builder, int sequence, DownloadItemAccessRole role)
        {
            builder.OpenComponent<MudSelectItem<DownloadItemAccessRole>>(sequence);
            builder.AddAttribute(sequence + 1, "Value", role);
            builder.CloseComponent();
        }

        #endregion

        #region Initial Methods

        /// <summary>
        /// A fresh id per dialog instance, so the OK button's form attribute points only at this
        /// dialog's EditForm.
        /// </summary>
        private string FormId = Guid.NewGuid().ToString();
        private EditContext _context;
        /// <summary>
        /// Stays false until the first Validate; it is read by the OK button's Disabled state and
        /// by OnKeyPress_Enter.
        /// </summary>
        private bool _isValid;

        protected override void OnInitialized()
        {
            // Each new dialog starts with Club and Everyone selected, replacing whatever
            // AccessRoles the supplied Model carried.
            Model.AccessRoles = new[] { DownloadItemAccessRole.Club, DownloadItemAccessRole.Everyone };

            _context = new EditContext(Model);
            Validate();
            // Keeps _isValid current after every edit, including the NotifyFieldChanged calls made
            // for the role select and the file picker.
            _context.OnFieldChanged += (sender, args) =>
            {
                Validate();
            };
        }


        /// <summary>
        /// EditContext.Validate returns true only when no validation messages remain;
        /// StateHasChanged re-renders so the OK button picks up the new state.
        /// </summary>
        private void Validate()
        {
            _isValid = _context.Validate();
            StateHasChanged();
        }

        #endregion

        #region Lifecycle Methods

        /// <summary>
        /// The validator attaches to the EditContext while the form first renders, so the up-front
        /// validation in OnInitialized finds no rules; this one sets the OK state and messages.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            // The StateHasChanged inside Validate triggers another render, but firstRender is
            // false then, so this runs once and does not loop.
            if (firstRender)
            {
                Validate();
            }
        }


        #endregion

        #region Custom Methods

        /// <summary>
        /// Returns the whole list for blank input, otherwise a case-insensitive substring match;
        /// for example, typing ou matches a category such as Youth.
        /// </summary>
        private Task<IEnumerable<string>> SearchCategories(string value, CancellationToken token)
        {
            // if text is null or empty, show complete list
            if (string.IsNullOrWhiteSpace(value))
            {
                return Task.FromResult(Categories);
            }
            else
            {
                return Task.FromResult(Categories.Where(p => p.Contains(value, StringComparison.InvariantCultureIgnoreCase)));
            }
        }

        /// <summary>
        /// The dialog stays open when PublishResult returns false, so the user can correct the
        /// input and press OK again.
        /// </summary>
        private async void Submit()
        {
            var response = await _mediator.Send(Model);

            if (_snackBar.PublishResult(response))
            {
                MudDialog.Close(DialogResult.Ok(response.Data));
            }
        }

        /// <summary>
        /// Closes the dialog as cancelled, so the caller receives no data.
        /// </summary>
        private void Cancel() => MudDialog.Cancel();

        /// <summary>
        /// Submits on Enter only while the form is valid, matching the rule that disables the OK
        /// button.
        /// </summary>
        private void OnKeyPress_Enter(KeyboardEventArgs args)
        {
            if (args.Key.Equals("Enter", StringComparison.InvariantCultureIgnoreCase) && _isValid)
            {
                Submit();
            }
        }

        private void FileSelected(IBrowserFile file)
        {
            // The stream is opened only when the command's consumer calls this delegate;
            // long.MaxValue lifts the default size limit of OpenReadStream.
            Model.OpenContentStream = () => file.OpenReadStream(long.MaxValue);
            Model.ContentType = file.ContentType;
            Model.ContentLength = file.Size;
            // These assignments write to the model directly rather than through an input, so the
            // field change is raised here to recompute _isValid and the file name's messages.
            // The chosen file's name replaces anything typed into the Filename field.
            Model.Filename = file.Name;
            _context.NotifyFieldChanged(FieldIdentifier.Create(() => Model.Filename));
        }

        #endregion
    }
}
