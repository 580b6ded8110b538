/*
 * Renders a page that builds a command to create a report from a snapshot and sends it through the
 * mediator when the form is valid and submitted. The command object is the single model shared by
 * the form fields, the picker dialogs and the save call, and every input writes straight into it.
 * The snapshot, match and offset values can be set only through the picker dialogs, which also
 * keep the chosen snapshot and match for display. The save button in the toolbar is drawn only
 * once the validator component's reference has been captured, which is why the component renders a
 * second time after the first render.
 */
using Blazored.FluentValidation;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Commands;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Queries;
using Welvevex.Matchreporting.Application.Features.Models;
using Welvevex.Matchreporting.Client.Extensions;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Shared.Common;

namespace Welvevex.Matchreporting.Client.Pages.Administration.Reports;

[Route("/administration/reports/create")]
public class Create : ComponentBase
{
    [Inject] private IStringLocalizer<Create> _localizer { get; set; }
    [Inject] private PageHistoryManager _pageHistory { get; set; }
    [Inject] private Microsoft.JSInterop.IJSRuntime _jsRuntime { get; set; }
    [Inject] private Blazored.LocalStorage.ILocalStorageService _localStorage { get; set; }
    [Inject] private ClientPreferenceManager _clientPreferenceManager { get; set; }
    [Inject] private HttpClient _httpClient { get; set; }
    [Inject] private MudBlazor.IDialogService _dialogService { get; set; }
    [Inject] private MudBlazor.ISnackbar _snackBar { get; set; }
    [Inject] private IAuthorizationService _authorizationService { get; set; }
    [Inject] private NavigationManager _navigationManager { get; set; }
    [Inject] private IFileStorageManager _fileManager { get; set; }
    [Inject] private MediatR.IMediator _mediator { get; set; }

    private Blazored.FluentValidation.FluentValidationValidator _fluentValidationValidator;
    /// <summary>
    /// Each read runs the validator over the whole model with all rule sets and returns the result.
    /// It throws while the validator reference is still null, so callers read it only after the
    /// form has rendered once. Because it runs validation as a side effect, it is also read with a
    /// discard to refresh the form's validation state.
    /// </summary>
    private bool Validated => _fluentValidationValidator.Validate(options => options.IncludeAllRuleSets());

    /// <summary>
    /// This single command instance is the EditForm model and the object sent on save. It is never
    /// replaced, so field bindings, pickers and validation messages all refer to the same object
    /// for the page's lifetime.
    /// </summary>
    private readonly CreateReportFromSnapshotCommand _model = new();
    /// <summary>
    /// Kept only to show the chosen match's details and to pass its date to the offset picker; the
    /// command itself carries only the match id.
    /// </summary>
    private MatchModel _selectedMatch = null;
    /// <summary>
    /// Non-null once a snapshot has been picked. It controls whether the id/version text is shown
    /// and provides the title shown next to it.
    /// </summary>
    private SnapshotResponseItem _selectedSnapshot = null;

    /// <summary>
    /// Exposes only the time-of-day part of the fixed due date so the time picker can edit it
    /// separately from the date picker, which writes the same model field.
    /// </summary>
    private TimeSpan? DueDateTime
    {
        get
        {
            return _model.FixedDueDateUTC?.TimeOfDay;
        }
        set
        {
            // With no due date yet, today's date from DateTime.Now is used so that choosing a time
            // alone still produces a full value.
            DateTime date = _model.FixedDueDateUTC ?? DateTime.Now;
            // Drops any existing time so the new time replaces it rather than adding to it. For
            // example, a stored value at 18:30 with a new time of 14:00 becomes the same day at
            // 14:00, not 08:30 the next day.
            date = new DateTime(date.Year, date.Month, date.Day);
            // A cleared time leaves the value at midnight of that day instead of clearing the
            // whole due date.
            if (value is not null)
            {
                date += value.Value;
            }
            _model.FixedDueDateUTC = date;
        }
    }

    /// <summary>
    /// The validator reference is captured during the first render, so a second render is forced
    /// to show the save button.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        // Only the first render triggers another render. Doing this on every render would loop
        // without end, because each StateHasChanged leads to another OnAfterRender.
        if (firstRender)
        {
            StateHasChanged();
        }
    }

    /// <summary>
    /// Called only from the form's valid-submit callback, so the validator has already passed. The
    /// model is not reset afterwards, so saving again sends the same values.
    /// </summary>
    private async Task SaveAsync()
    {
        var response = await _mediator.Send(_model);
        _snackBar.PublishResult(response);
    }

    private async Task InvokeSnapshotPicker()
    {
        // A null result means the dialog was closed without a choice, and the model is then left
        // unchanged.
        var snapshot = await _dialogService.InvokeSnapshotPicker();
        if (snapshot is not null)
        {
            // Template id and version together identify the snapshot in the command; the id
            // field's error display is tied to TemplateId.
            _model.TemplateId = snapshot.TemplateId;
            _model.Version = snapshot.Version;
            // The snapshot title is only a default. A title the user has already typed is kept,
            // and whitespace-only titles count as empty.
            if (string.IsNullOrWhiteSpace(_model.Title))
            {
                _model.Title = snapshot.Title;
            }
            _selectedSnapshot = snapshot;
        }
    }
    private async Task InvokeMatchPickerModal()
    {
        // The match is stored both for display and as its id in the model. The id text field is
        // read-only, so this is the only way MatchId gets set from the page.
        var result = await _dialogService.InvokeMatchPickerModal();
        if (result is not null)
        {
            _selectedMatch = result;
            _model.MatchId = result.MatchId;
            // Runs validation now, so rules that depend on the match id update at once instead of
            // waiting for the next submit.
            _ = Validated;
        }
    }

    private async Task InvokeOffsetPickerModal()
    {
        // The match date is passed so the dialog can relate the offset to the match. It is null
        // when no match has been picked, although the offset field stays disabled until one is.
        var result = await _dialogService.InvokeOffsetPickerModal(_selectedMatch?.DateUTC);
        // Only a chosen offset is written, so this dialog can set or change the offset but never
        // clear it.
        if (result.HasValue)
        {
            _model.SyncDueDateFromMatchWithOffset = result;
            _ = Validated;
        }
    }

    /// <summary>
    /// Sequence numbers must stay fixed for each call site so the renderer can compare output from
    /// one render to the next. Changing or reusing them within a builder disturbs how components
    /// and their state are matched.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageToolbar>(0);
        builder.AddAttribute(1, "Title", (string)_localizer["Report"]);
        builder.AddAttribute(2, "Description", (string)_localizer["Create a new report from a snapshot"]);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(toolbar =>
        {
            // On the first render the reference has not been captured yet, and reading Validated
            // would throw. The button is therefore skipped until the second render that
            // OnAfterRender forces.
            if (_fluentValidationValidator is not null)
            {
                toolbar.OpenComponent<MudBlazor.MudTooltip>(4);
                toolbar.AddAttribute(5, "Text", (string)_localizer["Save"]);
                toolbar.AddAttribute(6, "ChildContent", (RenderFragment)(tooltip =>
                {
                    tooltip.OpenComponent<MudBlazor.MudIconButton>(7);
                    tooltip.AddAttribute(8, "Variant", MudBlazor.Variant.Filled);
                    tooltip.AddAttribute(9, "Icon", MudBlazor.Icons.Material.Outlined.Save);
                    // The button sits in the toolbar outside the EditForm. The HTML form attribute
                    // links it to the element with id reportForm, so a click submits that form and
                    // fires OnValidSubmit.
                    tooltip.AddAttribute(10, "ButtonType", MudBlazor.ButtonType.Submit);
                    tooltip.AddAttribute(11, "form", "reportForm");
                    tooltip.AddAttribute(12, "Color", MudBlazor.Color.Success);
                    // Evaluated on every render, so each render of the toolbar also runs the
                    // validator.
                    tooltip.AddAttribute(13, "Disabled", !Validated);
                    tooltip.CloseComponent();
                }));
                toolbar.CloseComponent();
            }
        }));
        builder.CloseComponent();

        if (_model is not null)
        {
            builder.OpenComponent<EditForm>(14);
            builder.AddAttribute(15, "Model", _model);
            builder.AddAttribute(16, "id", "reportForm");
            // Valid-submit only: when any rule fails, SaveAsync is not called.
            builder.AddAttribute(17, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SaveAsync));
            builder.AddAttribute(18, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenComponent<FluentValidationValidator>(19);
                // The reference is assigned after the render has finished. That is why the
                // toolbar, which is built earlier in the same pass, cannot see it until a later
                // render.
                form.AddComponentReferenceCapture(20, value => _fluentValidationValidator = (FluentValidationValidator)value);
                form.CloseComponent();

                form.OpenComponent<MudBlazor.MudGrid>(22);
                form.AddAttribute(23, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudBlazor.MudItem>(24);
                    grid.AddAttribute(25, "xs", 12);
                    grid.AddAttribute(26, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudBlazor.MudTextField<string>>(27);
                        item.AddAttribute(28, "For", (System.Linq.Expressions.Expression<Func<string>>)(() => _model.Title));
                        item.AddAttribute(29, "Label", (string)_localizer["Title"]);
                        item.AddAttribute(30, "Value", _model.Title);
                        item.AddAttribute(31, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.Title = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudBlazor.MudItem>(33);
                    grid.AddAttribute(34, "xs", 12);
                    grid.AddAttribute(35, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudBlazor.MudTextField<string>>(36);
                        item.AddAttribute(37, "For", (System.Linq.Expressions.Expression<Func<string>>)(() => _model.Description));
                        item.AddAttribute(38, "Label", (string)_localizer["Description"]);
                        item.AddAttribute(39, "Value", _model.Description);
                        item.AddAttribute(40, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.Description = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudBlazor.MudItem>(42);
                    grid.AddAttribute(43, "xs", 12);
                    grid.AddAttribute(44, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudBlazor.MudTextField<string>>(45);
                        item.AddAttribute(46, "For", (System.Linq.Expressions.Expression<Func<string>>)(() => _model.Prefix));
                        item.AddAttribute(47, "Label", (string)_localizer["Prefix"]);
                        item.AddAttribute(48, "Value", _model.Prefix);
                        item.AddAttribute(49, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.Prefix = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    // Rows are split across the 12-column grid. The snapshot id (3) and snapshot
                    // title (9) share a row, and likewise match id and match details; at md the
                    // due-date row is offset 5, "or" 2, date 3 and time 2, which again adds up to
                    // 12.
                    grid.OpenComponent<MudBlazor.MudItem>(51);
                    grid.AddAttribute(52, "xs", 3);
                    grid.AddAttribute(53, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudBlazor.MudField>(54);
                        item.AddAttribute(55, "Label", (string)_localizer["SnapshotId"]);
                        // MudField has no For binding, so errors for TemplateId are pulled from
                        // the edit context here and in ErrorText below. Any message marks the
                        // field as an error and all messages are joined with spaces.
                        item.AddAttribute(56, "Error", context.GetValidationMessages(() => _model.TemplateId).Any());
                        item.AddAttribute(57, "Adornment", MudBlazor.Adornment.End);
                        item.AddAttribute(58, "AdornmentIcon", MudBlazor.Icons.Material.Filled.Search);
                        item.AddAttribute(59, "OnAdornmentClick", EventCallback.Factory.Create<MouseEventArgs>(this, InvokeSnapshotPicker));
                        item.AddAttribute(60, "ChildContent", (RenderFragment)(field =>
                        {
                            // Shows "TemplateId/Version", for example template 7 at version 3 as
                            // "7/3", only after a snapshot has been picked. Otherwise the field
                            // stays empty.
                            field.AddContent(61, _selectedSnapshot is not null ? $"{_model.TemplateId}/{_model.Version}" : "");
                        }));
                        item.AddAttribute(62, "ErrorText", string.Join(" ", context.GetValidationMessages(() => _model.TemplateId)));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudBlazor.MudItem>(63);
                    grid.AddAttribute(64, "xs", 9);
                    grid.AddAttribute(65, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudBlazor.MudField>(66);
                        item.AddAttribute(67, "Label", (string)_localizer["Snapshot"]);
                        item.AddAttribute(69, "ChildContent", (RenderFragment)(field =>
                        {
                            field.AddContent(70, _selectedSnapshot?.Title);
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudBlazor.MudItem>(72);
                    grid.AddAttribute(73, "xs", 3);
                    grid.AddAttribute(74, "ChildContent", (RenderFragment)(item =>
                    {
                        // Read-only display of MatchId. The value changes only through the
                        // adornment button that opens the match picker.
                        item.OpenComponent<MudBlazor.MudTextField<int?>>(75);
                        item.AddAttribute(76, "For", (System.Linq.Expressions.Expression<Func<int?>>)(() => _model.MatchId));
                        item.AddAttribute(77, "Label", (string)_localizer["MatchId"]);
                        item.AddAttribute(78, "ReadOnly", true);
                        item.AddAttribute(79, "Adornment", MudBlazor.Adornment.End);
                        item.AddAttribute(80, "AdornmentIcon", MudBlazor.Icons.Material.Filled.Search);
                        item.AddAttribute(81, "OnAdornmentClick", EventCallback.Factory.Create<MouseEventArgs>(this, InvokeMatchPickerModal));
                        item.AddAttribute(82, "Value", _model.MatchId);
                        item.AddAttribute(83, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _model.MatchId = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudBlazor.MudItem>(85);
                    grid.AddAttribute(86, "xs", 9);
                    grid.AddAttribute(87, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudBlazor.MudField>(88);
                        item.AddAttribute(89, "Label", (string)_localizer["Match"]);
                        item.AddAttribute(90, "ChildContent", (RenderFragment)(field =>
                        {
                            field.AddContent(91, _selectedMatch?.ToDetailedString());
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudBlazor.MudItem>(93);
                    grid.AddAttribute(94, "xs", 12);
                    grid.AddAttribute(95, "md", 5);
                    grid.AddAttribute(96, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudBlazor.MudTextField<TimeSpan?>>(97);
                        // The offset is measured from the match date, so the field stays disabled
                        // until a match id is set.
                        item.AddAttribute(98, "Disabled", !_model.MatchId.HasValue);
                        item.AddAttribute(99, "For", (System.Linq.Expressions.Expression<Func<TimeSpan?>>)(() => _model.SyncDueDateFromMatchWithOffset));
                        item.AddAttribute(100, "ReadOnly", true);
                        item.AddAttribute(101, "Label", (string)_localizer["SyncDueDateFromMatchWithOffset"]);
                        item.AddAttribute(102, "Adornment", MudBlazor.Adornment.End);
                        item.AddAttribute(103, "AdornmentIcon", MudBlazor.Icons.Material.Filled.Search);
                        item.AddAttribute(104, "OnAdornmentClick", EventCallback.Factory.Create<MouseEventArgs>(this, InvokeOffsetPickerModal));
                        // Read-only as well. The value comes only from InvokeOffsetPickerModal,
                        // and ValueChanged just mirrors it back into the model.
                        item.AddAttribute(105, "Value", _model.SyncDueDateFromMatchWithOffset);
                        item.AddAttribute(106, "ValueChanged", EventCallback.Factory.Create<TimeSpan?>(this, value => _model.SyncDueDateFromMatchWithOffset = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudBlazor.MudItem>(108);
                    grid.AddAttribute(109, "xs", 12);
                    grid.AddAttribute(110, "md", 2);
                    grid.AddAttribute(111, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudBlazor.MudField>(112);
                        item.AddAttribute(113, "ChildContent", (RenderFragment)(field =>
                        {
                            field.OpenComponent<MudBlazor.MudText>(114);
                            field.AddAttribute(115, "Typo", MudBlazor.Typo.body2);
                            field.AddAttribute(116, "ChildContent", (RenderFragment)(text =>
                            {
                                // Separates the two ways of giving a due date: an offset from the
                                // match, or the fixed date and time to its right. Which
                                // combinations are accepted is left to the validator.
                                text.AddContent(117, (string)_localizer["or"]);
                            }));
                            field.CloseComponent();
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudBlazor.MudItem>(119);
                    grid.AddAttribute(120, "xs", 6);
                    grid.AddAttribute(121, "md", 3);
                    grid.AddAttribute(122, "ChildContent", (RenderFragment)(item =>
                    {
                        // Writes FixedDueDateUTC directly with the picked value, while the time
                        // picker beside it edits the same field through DueDateTime so the chosen
                        // day is kept.
                        item.OpenComponent<MudBlazor.MudDatePicker>(123);
                        item.AddAttribute(124, "For", (System.Linq.Expressions.Expression<Func<DateTime?>>)(() => _model.FixedDueDateUTC));
                        item.AddAttribute(125, "PickerVariant", MudBlazor.PickerVariant.Inline);
                        item.AddAttribute(126, "AutoClose", true);
                        item.AddAttribute(127, "Label", (string)_localizer["FixedDueDateUTC"]);
                        item.AddAttribute(128, "Editable", true);
                        item.AddAttribute(129, "Date", _model.FixedDueDateUTC);
                        item.AddAttribute(130, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => _model.FixedDueDateUTC = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudBlazor.MudItem>(132);
                    grid.AddAttribute(133, "xs", 6);
                    grid.AddAttribute(134, "md", 2);
                    grid.AddAttribute(135, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudBlazor.MudTimePicker>(136);
                        // The For expression points at the page property rather than at a model
                        // member. This differs from the other fields, which point straight at
                        // _model.
                        item.AddAttribute(137, "For", (System.Linq.Expressions.Expression<Func<TimeSpan?>>)(() => DueDateTime));
                        item.AddAttribute(138, "PickerVariant", MudBlazor.PickerVariant.Inline);
                        item.AddAttribute(139, "AutoClose", true);
                        item.AddAttribute(140, "Label", (string)_localizer["FixedDueDateUTC"]);
                        item.AddAttribute(141, "Editable", true);
                        item.AddAttribute(142, "Time", DueDateTime);
                        // Goes through the DueDateTime setter, which keeps the chosen day and
                        // replaces only its time.
                        item.AddAttribute(143, "TimeChanged", EventCallback.Factory.Create<TimeSpan?>(this, value => DueDateTime = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudBlazor.MudItem>(145);
                    grid.AddAttribute(146, "xs", 12);
                    grid.AddAttribute(147, "ChildContent", (RenderFragment)(item =>
                    {
                        // Bound straight to the model flag, which is sent with the command on
                        // save.
                        item.OpenComponent<MudBlazor.MudCheckBox<bool>>(148);
                        item.AddAttribute(149, "For", (System.Linq.Expressions.Expression<Func<bool>>)(() => _model.AutoSubmit));
                        item.AddAttribute(150, "Label", (string)_localizer["AutoSubmit"]);
                        item.AddAttribute(151, "Value", _model.AutoSubmit);
                        item.AddAttribute(152, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _model.AutoSubmit = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                form.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
