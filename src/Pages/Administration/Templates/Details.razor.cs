/*
 * A routed page that creates a template when TemplateId has its default value and edits an
 * existing one otherwise. On init it builds a CreateOrEditTemplateCommand, either with a default
 * form or filled from the loaded template. It binds the command to a fresh EditContext and keeps a
 * deep copy as the baseline. Field edits and form edits call RefreshView, which recomputes the
 * modified and valid flags that enable the toolbar buttons. Saving sends the command through the
 * mediator and resets the baseline on success. Snapshot and delete confirm through dialogs before
 * sending their own commands.
 */
using Welvevex.Matchreporting.Client.Extensions;
using Welvevex.Matchreporting.Client.Shared.Administration.Templates;
using Welvevex.Matchreporting.Client.Shared.Common;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Blazored.FluentValidation;
using Blazored.LocalStorage;
using MediatR;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Commands;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Queries;
using System.Threading.Tasks;
using System;
using System.Linq.Expressions;
using System.Net.Http;
using System.Text.Json;
using Microsoft.Extensions.Localization;

namespace Welvevex.Matchreporting.Client.Pages.Administration.Templates
{
    [Route("/administration/templates/{templateId:guid}")]
    public class Details : ComponentBase
    {
        [Inject] private JsonSerializerOptions _options { get; set; } = default!;
        [Inject] private IStringLocalizer<Details> _localizer { get; set; } = default!;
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
        /// Bound from the route's guid segment. Its default value marks a new template. SaveAsync
        /// overwrites it with the created id, so later snapshot and delete clicks use the stored
        /// id.
        /// </summary>
        [Parameter] public Guid TemplateId { get; set; }

        /// <summary>
        /// Wraps whatever object _command currently points to. SetContext replaces it whenever
        /// _command is swapped.
        /// </summary>
        private EditContext _editContext = default!;
        /// <summary>
        /// Both flags start false and change only in RefreshView. That means Save stays disabled
        /// until the first field or form change.
        /// </summary>
        private bool _isValid;
        private bool _isModified;

        /// <summary>
        /// _command is the live, edited model and stays null until OnInitializedAsync finishes; the
        /// render tree shows the loading placeholder while it is null. _originalCommand is a deep
        /// copy taken at the last load, save or undo, and CheckModified compares the two.
        /// </summary>
        private CreateOrEditTemplateCommand _command = default!;
        private CreateOrEditTemplateCommand _originalCommand = default!;

        /// <summary>
        /// Reached through the form's OnValidSubmit. The guard reads the flag cached by the last
        /// RefreshView rather than validating again.
        /// </summary>
        private async Task SaveAsync()
        {
            if (_isValid)
            {
                var response = await _mediator.Send(_command);
                // Everything below runs only when PublishResult returns true for the response.
                if (_snackBar.PublishResult(response))
                {
                    // create submit
                    if (!_command.TemplateId.HasValue)
                    {
                        // Setting TemplateId and _command.TemplateId first means a second save
                        // edits the new template instead of creating another. The navigation
                        // switches to the edit URL without a full reload. Because it replaces the
                        // history entry, going back skips the blank create URL.
                        TemplateId = response.Data;
                        _command.TemplateId = response.Data;
                        _navigationManager.NavigateTo($"administration/templates/{TemplateId}", false, true);
                    }

                    // The copy keeps later edits to _command from altering the baseline.
                    // RefreshView then recomputes both flags against it.
                    _originalCommand = _command.DeepCopy();
                    RefreshView();
                }
            }
            else
            {
                // Reached when the cached flag is false, for example when the last validation
                // found errors.
                _snackBar.Add("Data is not valid and was not saved.", Severity.Error);
            }
        }

        protected override async Task OnInitializedAsync()
        {
            var command = new CreateOrEditTemplateCommand();

            // The default value means nothing is loaded; the command starts with FormModel's
            // default form and no TemplateId.
            if (TemplateId == default)
            {
                command.Form = FormModel.CreateDefault();
            }
            else
            {
                // LoadDetails returns null on failure after showing its messages; the page then
                // keeps its loading placeholder.
                var details = await LoadDetails();
                if (details == null)
                {
                    return;
                }

                // Fields are copied one by one into a new command rather than binding the query
                // response itself. The save path therefore always sends a
                // CreateOrEditTemplateCommand.
                command.TemplateId = details.TemplateId;
                command.Title = details.Title;
                command.Description = details.Description;
                command.Prefix = details.Prefix;
                command.Form = details.Form;
            }

            // SetContext must run before the baseline copy so _command is set when rendering
            // resumes. The copy is taken from the same object that now sits behind the
            // EditContext.
            SetContext(command);
            _originalCommand = command.DeepCopy();
        }

        /// <summary>
        /// Swaps the edited model. Undo calls it as well as init.
        /// </summary>
        private void SetContext(CreateOrEditTemplateCommand command)
        {
            if (_editContext != null)
            {
                // Unhooks the handler from the replaced context so it no longer calls RefreshView
                // for the discarded model.
                _editContext.OnFieldChanged -= OnEditContext_FieldChanged;
            }

            // An EditContext is tied to one model instance, so swapping the model needs a new
            // context. Validation messages held by the old context are dropped with it.
            _editContext = new EditContext(command);
            _command = command;

            _editContext.OnFieldChanged += OnEditContext_FieldChanged;
        }

        private void OnEditContext_FieldChanged(object? sender, FieldChangedEventArgs args) => RefreshView();

        /// <summary>
        /// The flags are computed before StateHasChanged so the re-render reflects them in the
        /// toolbar's Disabled values.
        /// </summary>
        private void RefreshView()
        {
            CheckModified();
            CheckIsValid();

            StateHasChanged();
        }

        private void CheckModified()
        {
            // Uses the command type's != operator against the last baseline.
            _isModified = _command != _originalCommand;
        }

        private void CheckIsValid()
        {
            // Validate runs every validator attached to the context, the FluentValidationValidator
            // in the form included. It checks the whole model, so messages can appear for fields
            // the user has not touched yet.
            _isValid = _editContext.Validate();
        }

        private async Task<GetTemplateByIdResponse> LoadDetails()
        {
            var query = new GetTemplateByIdQuery { TemplateId = TemplateId };
            var response = await _mediator.Send(query);
            if (response.Succeeded)
            {
                // Only a succeeded response's Data is returned to OnInitializedAsync.
                return response.Data;
            }

            // Each message gets its own error snackbar. An empty Messages list shows nothing, but
            // null is still returned.
            foreach (string message in response.Messages)
            {
                _snackBar.Add(message, Severity.Error);
            }

            return null;
        }

        /// <summary>
        /// Restores the baseline by copying it, so edits after an undo never reach
        /// _originalCommand. The following RefreshView recomputes both flags.
        /// </summary>
        private void Undo()
        {
            SetContext(_originalCommand.DeepCopy());
            RefreshView();
        }

        private async Task MakeSnapshot(Guid id)
        {
            // The modal is prefilled from _command. Since the button is disabled while edits are
            // pending, those fields match the saved template.
            var command = await _dialogService
                .InvokeModal<MakeSnapshotModal, MakeSnapshotCommand>(_localizer["Snapshot Header"], new()
                {
                    { nameof(MakeSnapshotModal.Model), new MakeSnapshotCommand { 
                        TemplateId = id,
                        Title = _command.Title,
                        Description = _command.Description,
                        Prefix = _command.Prefix
                    } },
                    { nameof(MakeSnapshotModal.Message), _localizer["Snapshot Content"].ToString() }
                });

            // A null result from the modal skips sending anything.
            if (command != null)
            {
                var response = await _mediator.Send(command);
                if (_snackBar.PublishResult(response))
                {
                    // Only re-renders and recomputes the flags; the snapshot does not change
                    // _command.
                    RefreshView();
                }
            }
        }

        private async Task Delete(Guid id)
        {
            // Nothing is sent unless the confirmation modal returns true.
            if (await _dialogService.InvokeConfirmationModal(_localizer["Delete"], _localizer["Delete Content"]))
            {
                var response = await _mediator.Send(new DeleteTemplateCommand() { TemplateId = id });
                if (_snackBar.PublishResult(response))
                {
                    // After a successful delete the page leaves through the page history, since
                    // the edited template no longer exists.
                    _pageHistory.NavigateBack();
                }
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageToolbar>(0);
            builder.AddAttribute(1, "Title", (string)_localizer["Template"]);
            // Shows Add for a new template and Update for an existing one, decided by TemplateId's
            // default value.
            builder.AddAttribute(2, "Description", (string)(TemplateId == default ? _localizer["Add"] : _localizer["Update"]));
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(toolbar =>
            {
                // The toolbar buttons appear only once init has produced a command. A failed load
                // leaves the toolbar with just its title.
                if (_command != null)
                {
                    toolbar.OpenComponent<MudTooltip>(4);
                    toolbar.AddAttribute(5, "Text", (string)_localizer["Undo"]);
                    toolbar.AddAttribute(6, "Class", "pe-2");
                    toolbar.AddAttribute(7, "ChildContent", (RenderFragment)(tooltip =>
                    {
                        tooltip.OpenComponent<MudIconButton>(8);
                        tooltip.AddAttribute(9, "Icon", Icons.Material.Outlined.Undo);
                        // Undo is enabled only while unsaved edits exist.
                        tooltip.AddAttribute(10, "Disabled", !_isModified);
                        tooltip.AddAttribute(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Undo));
                        tooltip.CloseComponent();
                    }));
                    toolbar.CloseComponent();

                    toolbar.OpenComponent<MudTooltip>(12);
                    toolbar.AddAttribute(13, "Text", (string)_localizer["Save"]);
                    toolbar.AddAttribute(14, "ChildContent", (RenderFragment)(tooltip =>
                    {
                        tooltip.OpenComponent<MudIconButton>(15);
                        tooltip.AddAttribute(16, "Variant", Variant.Filled);
                        tooltip.AddAttribute(17, "Icon", Icons.Material.Outlined.Save);
                        // The Save button has no OnClick. It is a submit button tied through the
                        // HTML form attribute to the EditForm whose id is templateform. Clicking
                        // it submits that form, which validates and then calls SaveAsync through
                        // OnValidSubmit.
                        tooltip.AddAttribute(18, "ButtonType", ButtonType.Submit);
                        tooltip.AddAttribute(19, "form", "templateform");
                        tooltip.AddAttribute(20, "Color", Color.Success);
                        // Enabled only when both flags are true. For example, modified with a
                        // validation error gives true || ... evaluated as false || true, which is
                        // true, so the button stays disabled.
                        tooltip.AddAttribute(21, "Disabled", !_isModified || !_isValid);
                        tooltip.CloseComponent();
                    }));
                    toolbar.CloseComponent();

                    toolbar.OpenComponent<MudTooltip>(22);
                    toolbar.AddAttribute(23, "Text", (string)_localizer["Make Snapshot"]);
                    toolbar.AddAttribute(24, "Class", "pe-2");
                    toolbar.AddAttribute(25, "ChildContent", (RenderFragment)(tooltip =>
                    {
                        tooltip.OpenComponent<MudIconButton>(26);
                        tooltip.AddAttribute(27, "Icon", Icons.Material.Outlined.PhotoCamera);
                        // Disabled while edits are pending or the template was never saved. The
                        // snapshot is taken from the stored template, not from the form's unsaved
                        // state.
                        tooltip.AddAttribute(28, "Disabled", _isModified || TemplateId == default);
                        // The lambda reads TemplateId when clicked, so after a create it passes
                        // the new id.
                        tooltip.AddAttribute(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MakeSnapshot(TemplateId)));
                        tooltip.CloseComponent();
                    }));
                    toolbar.CloseComponent();

                    toolbar.OpenComponent<MudTooltip>(30);
                    toolbar.AddAttribute(31, "Text", (string)_localizer["Delete"]);
                    toolbar.AddAttribute(32, "Class", "pe-2");
                    toolbar.AddAttribute(33, "ChildContent", (RenderFragment)(tooltip =>
                    {
                        tooltip.OpenComponent<MudIconButton>(34);
                        tooltip.AddAttribute(35, "Icon", Icons.Material.Outlined.Delete);
                        tooltip.AddAttribute(36, "Color", Color.Error);
                        tooltip.AddAttribute(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(TemplateId)));
                        // A template that was never saved has nothing to delete.
                        tooltip.AddAttribute(38, "Disabled", TemplateId == default);
                        tooltip.CloseComponent();
                    }));
                    toolbar.CloseComponent();
                }
            }));
            builder.CloseComponent();

            if (_command != null)
            {
                builder.OpenComponent<EditForm>(38);
                // Passing EditContext instead of Model makes the form use the context built in
                // SetContext, the one whose field changes feed RefreshView.
                builder.AddAttribute(39, "EditContext", _editContext);
                builder.AddAttribute(40, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SaveAsync));
                builder.AddAttribute(41, "id", "templateform");
                // The context argument is ignored; the fields bind straight to _command.
                builder.AddAttribute(42, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    // Runs the command's validators, so an empty title is refused with its message.
                    form.OpenComponent<FluentValidationValidator>(88);
                    form.CloseComponent();
                    form.OpenComponent<MudGrid>(43);
                    form.AddAttribute(44, "ChildContent", (RenderFragment)(grid =>
                    {
                        grid.OpenComponent<MudItem>(45);
                        grid.AddAttribute(46, "xs", 12);
                        grid.AddAttribute(47, "ChildContent", (RenderFragment)(item =>
                        {
                            // Read-only display of TemplateId. It shows the default value until a
                            // new template is saved.
                            item.OpenComponent<MudTextField<Guid>>(48);
                            item.AddAttribute(49, "Label", (string)_localizer["TemplateId"]);
                            item.AddAttribute(50, "ReadOnly", true);
                            item.AddAttribute(51, "Value", TemplateId);
                            item.AddAttribute(52, "ValueChanged", EventCallback.Factory.Create<Guid>(this, value => TemplateId = value));
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();

                        grid.OpenComponent<MudItem>(53);
                        grid.AddAttribute(54, "xs", 12);
                        grid.AddAttribute(55, "md", 6);
                        grid.AddAttribute(56, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudTextField<string>>(57);
                            // For points the field at _command.Title, which lets it show
                            // validation messages for that property from the EditContext.
                            item.AddAttribute(58, "For", (Expression<Func<string>>)(() => _command.Title));
                            item.AddAttribute(59, "Label", (string)_localizer["Title"]);
                            item.AddAttribute(60, "Value", _command.Title);
                            // ValueChanged writes straight into _command, the same object the
                            // EditContext validates.
                            item.AddAttribute(61, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _command.Title = value));
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();

                        grid.OpenComponent<MudItem>(62);
                        grid.AddAttribute(63, "xs", 12);
                        grid.AddAttribute(64, "md", 6);
                        grid.AddAttribute(65, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudTextField<string>>(66);
                            item.AddAttribute(67, "For", (Expression<Func<string>>)(() => _command.Description));
                            item.AddAttribute(68, "Label", (string)_localizer["Description"]);
                            item.AddAttribute(69, "Value", _command.Description);
                            item.AddAttribute(70, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _command.Description = value));
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();

                        grid.OpenComponent<MudItem>(71);
                        grid.AddAttribute(72, "xs", 12);
                        grid.AddAttribute(73, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudTextField<string>>(74);
                            item.AddAttribute(75, "For", (Expression<Func<string>>)(() => _command.Prefix));
                            item.AddAttribute(76, "Label", (string)_localizer["Prefix"]);
                            item.AddAttribute(77, "Value", _command.Prefix);
                            item.AddAttribute(78, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _command.Prefix = value));
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();

                        grid.OpenComponent<MudItem>(79);
                        grid.AddAttribute(80, "xs", 12);
                        grid.AddAttribute(81, "ChildContent", (RenderFragment)(item =>
                        {
                            // FormView receives _command.Form. Its FormHasChanged callback runs
                            // RefreshView, so changes inside the form update the flags like field
                            // edits do.
                            item.OpenComponent<FormView>(82);
                            item.AddAttribute(83, "Model", _command.Form);
                            item.AddAttribute(84, "CanEdit", true);
                            item.AddAttribute(85, "FormHasChanged", EventCallback.Factory.Create(this, RefreshView));
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();
                    }));
                    form.CloseComponent();
                }));
                builder.CloseComponent();
                // Returning here keeps the loading placeholder from rendering under the form.
                return;
            }

            // Shown while _command is null: during loading, and permanently if LoadDetails failed.
            builder.OpenComponent<LoadingForm>(86);
            builder.AddAttribute(87, "Rows", 20);
            builder.CloseComponent();
        }
    }
}
