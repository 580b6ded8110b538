/*
 * Dialog that collects a title, description and prefix for a MakeSnapshotCommand and shows a
 * caller-supplied message. When confirmed, it returns that command as its result. An EditContext
 * over the command is created on initialization and validated again on every field change and
 * after the first render. The last result enables or disables Confirm. Confirm submits the form by
 * id, so a valid submit closes the dialog with the command, while Cancel cancels it.
 */
using System;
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
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Commands;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;

namespace Welvevex.Matchreporting.Client.Shared.Administration.Templates;

public class MakeSnapshotModal : ComponentBase
{
    [Inject] private IStringLocalizer<MakeSnapshotModal> _localizer { get; set; }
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

    /// <summary>
    /// Cascaded by the dialog service when the dialog is shown through it; Submit and Cancel close
    /// the dialog through this instance.
    /// </summary>
    [CascadingParameter]
    private MudDialogInstance MudDialog { get; set; }

    /// <summary>
    /// Created once in OnInitialized and passed to the EditForm, so the form, its validator and
    /// Validate all share this instance.
    /// </summary>
    private EditContext _context;
    /// <summary>
    /// Result of the last validation; false until the first Validate and used to disable Confirm.
    /// </summary>
    private bool _isValid;
    /// <summary>
    /// A new Guid per instance gives the form a unique id even when several of these dialogs exist
    /// at once.
    /// </summary>
    private string FormId = Guid.NewGuid().ToString();

    [Parameter]
    public MakeSnapshotCommand Model { get; set; }

    [Parameter]
    public string Message { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudContainer>(2);
            // Caps the content at 85% of the viewport height and scrolls beyond that.
            content.AddAttribute(3, "Style", "max-height: 85vh; overflow-y: scroll;");
            content.AddAttribute(4, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<EditForm>(5);
                container.AddAttribute(6, "EditContext", _context);
                container.AddAttribute(7, "id", FormId);
                // Submit runs only when validation passes at submit time, so an invalid command
                // never closes the dialog.
                container.AddAttribute(8, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
                container.AddAttribute(9, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    // Adds the FluentValidation validator to the shared EditContext; Validate
                    // depends on it being attached.
                    form.OpenComponent<FluentValidationValidator>(10);
                    form.CloseComponent();

                    form.OpenComponent<MudGrid>(12);
                    form.AddAttribute(13, "ChildContent", (RenderFragment)(grid =>
                    {
                        grid.OpenComponent<MudItem>(14);
                        grid.AddAttribute(15, "xs", 12);
                        grid.AddAttribute(16, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudTextField<string>>(17);
                            // The For expression ties the field to Model.Title, so its validation
                            // messages show under it and its edits raise OnFieldChanged on the
                            // EditContext.
                            item.AddAttribute(18, "For", (Expression<Func<string>>)(() => Model.Title));
                            item.AddAttribute(19, "Label", (string)_localizer["Title"]);
                            item.AddAttribute(20, "Value", Model.Title);
                            item.AddAttribute(21, "ValueChanged",
                                EventCallback.Factory.Create<string>(this, value => Model.Title = value));
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();

                        grid.OpenComponent<MudItem>(23);
                        grid.AddAttribute(24, "xs", 12);
                        grid.AddAttribute(25, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudTextField<string>>(26);
                            item.AddAttribute(27, "For", (Expression<Func<string>>)(() => Model.Description));
                            item.AddAttribute(28, "Label", (string)_localizer["Description"]);
                            item.AddAttribute(29, "Value", Model.Description);
                            item.AddAttribute(30, "ValueChanged",
                                EventCallback.Factory.Create<string>(this, value => Model.Description = value));
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();

                        grid.OpenComponent<MudItem>(32);
                        grid.AddAttribute(33, "xs", 12);
                        grid.AddAttribute(34, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudTextField<string>>(35);
                            item.AddAttribute(36, "For", (Expression<Func<string>>)(() => Model.Prefix));
                            item.AddAttribute(37, "Label", (string)_localizer["Prefix"]);
                            item.AddAttribute(38, "Value", Model.Prefix);
                            item.AddAttribute(39, "ValueChanged",
                                EventCallback.Factory.Create<string>(this, value => Model.Prefix = value));
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();

                        grid.OpenComponent<MudItem>(41);
                        grid.AddAttribute(42, "xs", 12);
                        grid.AddAttribute(43, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudText>(44);
                            item.AddAttribute(45, "ChildContent", (RenderFragment)(text =>
                            {
                                // The message is shown as plain text below the fields.
                                text.AddContent(46, Message);
                            }));
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();
                    }));
                    form.CloseComponent();
                }));
                container.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(47, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(48);
            actions.AddAttribute(49, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(50, "ChildContent", (RenderFragment)(button =>
            {
                button.AddContent(51, (string)_localizer["Cancel"]);
            }));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(53);
            actions.AddAttribute(54, "Color", Color.Success);
            actions.AddAttribute(55, "Variant", Variant.Filled);
            // Recomputed on every field change, so Confirm stays disabled while any rule fails.
            actions.AddAttribute(56, "Disabled", !_isValid);
            // The actions render outside the form element, so the HTML form attribute with FormId
            // is what makes this submit button submit the form.
            actions.AddAttribute(57, "form", FormId);
            actions.AddAttribute(58, "ButtonType", ButtonType.Submit);
            actions.AddAttribute(59, "ChildContent", (RenderFragment)(button =>
            {
                button.AddContent(60, (string)_localizer["Confirm"]);
            }));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The context must exist before the first render because the EditForm receives it; the change
    /// handler then keeps _isValid current.
    /// </summary>
    protected override void OnInitialized()
    {
        _context = new EditContext(Model);
        Validate();

        _context.OnFieldChanged += (sender, args) =>
        {
            Validate();
        };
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
        // The result data is the same Model instance the caller passed in, now holding the edited
        // values.
        MudDialog.Close(DialogResult.Ok(Model));
    }

    private void Cancel()
    {
        // The caller sees a result with Canceled set and no data.
        MudDialog.Cancel();
    }
}
