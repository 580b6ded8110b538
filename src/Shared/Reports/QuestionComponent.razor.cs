/*
 * Shows one question of a report as a MudBlazor card and keeps its answer rows in step with an
 * IQuestionService. Initialization subscribes to the service's delete, add and update events,
 * loads saved answers into _rows, adds one blank row to a simple field set that has none, and
 * starts loading team-rating reviews into _reviews. Rendering is written directly against
 * RenderTreeBuilder: a skeleton while answers load, then either a single card row for a
 * SimpleFieldSet or a div-based table for a TableFieldSet. Row, rating and previous-answer
 * controls call back into this component, which edits the two collections, re-renders and raises
 * AnswersChanged; Dispose removes the event handlers.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using MediatR;
using Blazored.LocalStorage;
using Microsoft.JSInterop;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Forms;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System;
using Welvevex.Matchreporting.Application.Features.Reporting.Queries;
using Welvevex.Matchreporting.Application.Features.Reporting.Models;
using Welvevex.Matchreporting.Forms.FieldSets;
using Welvevex.Matchreporting.Forms.Fields;
using System.Threading.Tasks;
using System.Linq;
using Welvevex.Matchreporting.Client.Extensions;
using Welvevex.Matchreporting.Client.Services;
using Welvevex.Matchreporting.Application.Features.Reporting.Models.Answers;

namespace Welvevex.Matchreporting.Client.Shared.Reports;

public class QuestionComponent : ComponentBase, IDisposable
{
    [Inject] private IStringLocalizer<QuestionComponent> _localizer { get; set; } = default!;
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
    /// Rows in display order. Saved rows carry an AnswerId and unsaved rows have null. The table
    /// renders one AnswerRowComponent per item, and the MinRows and MaxRows checks compare against
    /// this Count.
    /// </summary>
    private readonly ObservableCollection<AnswerRowItem> _rows = new ObservableCollection<AnswerRowItem>();

    /// <summary>
    /// Team-rating reviews, looked up by AnswerId with FirstOrDefault, so the first entry for an
    /// answer is the one shown and updated.
    /// </summary>
    private readonly ObservableCollection<ReviewRowResponse> _reviews = new ObservableCollection<ReviewRowResponse>();

    /// <summary>
    /// Starts true so the first render, which can happen before the awaited load in OnInitialized
    /// finishes, shows the skeleton.
    /// </summary>
    public bool IsLoadingAnswers { get; private set; } = true;

    [Parameter]
    public Guid ReportId { get; set; }

    [Parameter]
    public Typo TextTypo { get; set; } = Typo.h6;

    [Parameter]
    public Typo DescriptionTypo { get; set; } = Typo.subtitle2;

    [Parameter]
    public Question Question { get; set; } = default!;

    /// <summary>
    /// Optional. When it is not supplied, OnInitialized builds a QuestionService from the mediator,
    /// ReportId and Question, so those two parameters must already be set.
    /// </summary>
    [Parameter]
    public IQuestionService Service { get; set; } = default!;

    /// <summary>
    /// Raised when the service reports an added or updated answer, and after a row is removed from
    /// this component.
    /// </summary>
    [Parameter]
    public EventCallback AnswersChanged { get; set; }

    /// <summary>
    /// When true, the header buttons, the add-row cell and the trailing label row are not rendered,
    /// and every field receives ReadOnly.
    /// </summary>
    [Parameter]
    public bool IsReadOnly { get; set; } = default!;

    [Parameter]
    public IEnumerable<ReportDataShareModel>? DataShares { get; set; }

    [Parameter]
    public RenderFragment? SharedHeader { get; set; } = default!;

    /// <summary>
    /// Because the override is async void, Blazor does not wait for it. Rendering goes on while
    /// LoadAnswers is pending, and the closing StateHasChanged shows the loaded rows.
    /// </summary>
    protected override async void OnInitialized()
    {
        if (Service == null)
        {
            Service = new QuestionService(_mediator, ReportId, Question);
        }

        // These handlers hold a reference to this component through the service. Dispose removes
        // the same three.
        Service.AnswerDeleted += On_DeleteRow;
        Service.AnswerAdded += On_AnswersChanged;
        Service.AnswerUpdated += On_AnswersChanged;

        IsLoadingAnswers = true;

        var answers = await Service.LoadAnswers();
        foreach (var answer in answers)
        {
            _rows.Add(new AnswerRowItem()
            {
                AnswerId = answer.AnswerId,
                Answer = answer.Data
            });
        }

        // A simple field set is drawn only when it has exactly one row, so an unanswered question
        // gets a blank row to edit. Table field sets start with no rows.
        if (!_rows.Any() && Question.FieldSet is SimpleFieldSet)
        {
            AddNewRow();
        }

        // Not awaited. Reviews arrive later and trigger their own render, so the answers can
        // appear before their ratings.
        LoadReviews();

        IsLoadingAnswers = false;

        StateHasChanged();
    }

    /// <summary>
    /// The answer argument is ignored. Any add or update is forwarded to the parent as a plain
    /// notification.
    /// </summary>
    private async void On_AnswersChanged(object sender, AnswerResponseItem answer)
    {
        await AnswersChanged.InvokeAsync();
    }

    /// <summary>
    /// Replaces the current rows with answers taken from a previous report. Saved rows are deleted
    /// through the service and leave _rows through On_DeleteRow when AnswerDeleted fires. Unsaved
    /// rows are removed directly.
    /// </summary>
    private async void OnOldAnswerApplied(IEnumerable<AnswerResponseItem> oldAnswers)
    {
        Console.WriteLine("OnOldAnswerApplied applying {0} answers to question {1}", oldAnswers.Count(), Question.Text);
        // A snapshot is iterated because RemoveAnswerRowItem and On_DeleteRow remove items from
        // _rows during the loop.
        foreach (var row in _rows.ToArray())
        {
            if (row.AnswerId.HasValue)
            {
                await Service.DeleteAnswer(row.AnswerId.Value);
            }
            else
            {
                await RemoveAnswerRowItem(row);
            }
        }

        foreach (var answer in oldAnswers)
        {
            // Each copied answer becomes a new unsaved row (AnswerId null), filled field by field
            // from the old data.
            var row = AddNewRow();
            foreach (var field in answer.Data.Fields)
            {
                row.Answer.Apply(field.FieldId, field.GetValue());
            }
        }
        // The rows change after the awaits above, when the render that follows the callback has
        // already run.
        StateHasChanged();
    }

    /// <summary>
    /// When EnableTeamRatingReview is off, nothing loads and _reviews stays empty.
    /// </summary>
    private async void LoadReviews()
    {
        if (Question.EnableTeamRatingReview)
        {
            var reviews = await Service.LoadReviews();
            foreach (var review in reviews)
            {
                _reviews.Add(review);
            }
            StateHasChanged();
        }
    }

    /// <summary>
    /// Applies one rating to every saved row, one request after another. Unsaved rows are skipped
    /// because a review needs an AnswerId. A snapshot is iterated, because a row may be added or
    /// deleted between the requests.
    /// </summary>
    public async void UpdateAllReviews(ReviewModel review)
    {
        foreach (var row in _rows.ToArray())
        {
            if (row.AnswerId != null)
            {
                await UpdateReview(row.AnswerId.Value, review);
            }

        }
        StateHasChanged();
    }

    /// <summary>
    /// A null response from SaveReview changes nothing. An existing entry has its Data replaced in
    /// place, and otherwise the response is added. In both cases the row's RatingComponent gets the
    /// new model on the next render.
    /// </summary>
    public async Task UpdateReview(Guid answerId, ReviewModel review)
    {
        var response = await Service.SaveReview(answerId, review);
        if (response != null)
        {
            var currentReview = _reviews.FirstOrDefault(p => p.AnswerId == answerId);
            if (currentReview != null)
            {
                currentReview.Data = response.Data;
            }
            else
            {
                _reviews.Add(response);
            }
            StateHasChanged();
        }
    }

    /// <summary>
    /// A caller may pass a ready item; by default a blank row comes from Question.CreateAnswerRow.
    /// MaxRows is not checked here; RenderAddRowButton disables the button at the limit instead.
    /// </summary>
    public AnswerRowItem AddNewRow(AnswerRowItem? item = null)
    {
        if (item == null)
        {
            item = new AnswerRowItem
            {
                AnswerId = null,
                Answer = Question.CreateAnswerRow()
            };
        }

        _rows.Add(item);

        return item;
    }

    /// <summary>
    /// First throws if no row in _rows has this id.
    /// </summary>
    private async void On_DeleteRow(object sender, Guid answerId)
    {
        var row = _rows.First(p => p.AnswerId == answerId);
        await RemoveAnswerRowItem(row);
    }

    /// <summary>
    /// After the removal the component re-renders and then notifies the parent, so the parent sees
    /// the row count that is already on screen.
    /// </summary>
    private async Task RemoveAnswerRowItem(AnswerRowItem answerRowItem)
    {
        // Removed by reference: rows compare by AnswerId, so every unsaved row equals the others.
        var index = _rows.ToList().FindIndex(row => ReferenceEquals(row, answerRowItem));
        if (index >= 0)
        {
            _rows.RemoveAt(index);
        }
        StateHasChanged();
        await AnswersChanged.InvokeAsync();
    }

    /// <summary>
    /// The service can outlive this component (a parent passes it in), so its events let go of it.
    /// </summary>
    public void Dispose()
    {
        Service.AnswerDeleted -= On_DeleteRow;
        Service.AnswerAdded -= On_AnswersChanged;
        Service.AnswerUpdated -= On_AnswersChanged;
    }

    /// <summary>
    /// The sequence numbers are fixed constants per builder call, which lets Blazor's diff match
    /// frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The fields read the report their files belong to from the named cascade "ReportId".
        builder.OpenComponent<CascadingValue<Guid>>(3);
        builder.AddAttribute(4, "Name", "ReportId");
        builder.AddAttribute(5, "Value", ReportId);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCard>(0);
            card.AddAttribute(1, "Elevation", 2);
            card.AddAttribute(2, "ChildContent", (RenderFragment)RenderCardContent);
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderCardContent(RenderTreeBuilder builder)
    {
        // While loading, the card holds six wave-animated skeleton lines and nothing else.
        if (IsLoadingAnswers)
        {
            builder.OpenComponent<MudCardContent>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
            {
                for (var i = 0; i < 6; i++)
                {
                    content.OpenComponent<MudSkeleton>(2);
                    content.AddAttribute(3, "Animation", Animation.Wave);
                    content.CloseComponent();
                }
            }));
            builder.CloseComponent();
            return;
        }

        // A simple field set with any count other than one renders no rows. For example, two rows
        // left over from OnOldAnswerApplied show nothing.
        if (Question.FieldSet is SimpleFieldSet && _rows.Count == 1)
        {
            // Regions give each helper its own sequence-number space, so the helpers can reuse
            // numbers starting at 0.
            builder.OpenRegion(4);
            RenderSingleRow(builder, _rows.First());
            builder.CloseRegion();
        }

        if (Question.FieldSet is TableFieldSet tableFieldSet)
        {
            builder.OpenRegion(5);
            RenderTable(builder, tableFieldSet);
            builder.CloseRegion();
        }
    }

    /// <summary>
    /// The single-row layout places a header and every field inside one AnswerRowComponent.
    /// FieldComponent receives only the field definition and not the row.
    /// </summary>
    private void RenderSingleRow(RenderTreeBuilder builder, AnswerRowItem row)
    {
        builder.OpenComponent<AnswerRowComponent>(0);
        builder.AddAttribute(1, "AnswerRow", row);
        builder.AddAttribute(2, "Service", Service);
        builder.AddAttribute(3, "IsReadOnly", IsReadOnly);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(rowContent =>
        {
            rowContent.OpenComponent<MudCardHeader>(5);
            rowContent.AddAttribute(6, "Class", "pb-0");
            rowContent.AddAttribute(7, "CardHeaderContent", (RenderFragment)(header => RenderHeader(header, buttons =>
            {
                // A rating needs a saved answer, so unsaved rows show no rating control.
                if (Question.EnableTeamRatingReview && row.AnswerId.HasValue)
                {
                    buttons.OpenRegion(8);
                    RenderRowRating(buttons, row);
                    buttons.CloseRegion();
                }
                if (Question.ShowNPreviousAnswers > 0)
                {
                    buttons.OpenRegion(9);
                    RenderPreviousAnswers(buttons);
                    buttons.CloseRegion();
                }
                // The status button is always added here, but RenderHeader draws the button group
                // only when the component is editable.
                buttons.OpenComponent<StatusButtonComponent>(10);
                buttons.CloseComponent();
            })));
            rowContent.CloseComponent();

            rowContent.OpenComponent<MudCardContent>(11);
            rowContent.AddAttribute(12, "Class", "pt-0");
            rowContent.AddAttribute(13, "ChildContent", (RenderFragment)(fields =>
            {
                foreach (var field in Question.Fields)
                {
                    fields.OpenComponent<FieldComponent>(14);
                    fields.AddAttribute(15, "Field", field);
                    fields.AddAttribute(16, "ShowLabel", true);
                    fields.AddAttribute(17, "ReadOnly", IsReadOnly);
                    fields.CloseComponent();
                }
            }));
            rowContent.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// In the table header, the rating control applies one review to every saved row through
    /// UpdateAllReviews. Unlike the per-row control, it has no Model, so it does not show any
    /// current value.
    /// </summary>
    private void RenderTable(RenderTreeBuilder builder, TableFieldSet tableFieldSet)
    {
        builder.OpenComponent<MudCardHeader>(0);
        builder.AddAttribute(1, "CardHeaderContent", (RenderFragment)(header => RenderHeader(header, buttons =>
        {
            if (Question.EnableTeamRatingReview)
            {
                buttons.OpenComponent<RatingComponent>(2);
                buttons.AddAttribute(3, "ReviewChanged", EventCallback.Factory.Create<ReviewModel>(this, UpdateAllReviews));
                buttons.CloseComponent();
            }
            if (Question.ShowNPreviousAnswers > 0)
            {
                buttons.OpenRegion(4);
                RenderPreviousAnswers(buttons);
                buttons.CloseRegion();
            }
        })));
        builder.CloseComponent();

        builder.OpenComponent<MudCardContent>(5);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(content => RenderTableContent(content, tableFieldSet)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the table from divs carrying MudBlazor table classes, with display:table on the root.
    /// The label row is drawn in the head and, when editable, again after the last body row, so an
    /// add button also sits at the end of the list.
    /// </summary>
    private void RenderTableContent(RenderTreeBuilder builder, TableFieldSet tableFieldSet)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mud-table mud-xs-table mud-table-dense mud-table-hover");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "mud-table-container");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "style", "display:table;");
        builder.AddAttribute(6, "class", "mud-table-root");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "mud-table-head");
        builder.OpenRegion(9);
        RenderLabelRow(builder, tableFieldSet);
        builder.CloseRegion();
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "mud-table-body");
        // Every row shares sequence 12 inside its own region. The SetKey in RenderTableRow keeps
        // each component matched to its row when rows are inserted or removed.
        foreach (var row in _rows)
        {
            builder.OpenRegion(12);
            RenderTableRow(builder, row, tableFieldSet);
            builder.CloseRegion();
        }
        if (!IsReadOnly)
        {
            builder.OpenRegion(13);
            RenderLabelRow(builder, tableFieldSet);
            builder.CloseRegion();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// One label cell per field from Question.Fields, plus a cell holding the add button when
    /// editable. The same method draws both the head row and the trailing row.
    /// </summary>
    private void RenderLabelRow(RenderTreeBuilder builder, TableFieldSet tableFieldSet)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mud-table-row");
        foreach (var field in Question.Fields)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "mud-table-cell");
            builder.AddContent(4, field.Label);
            builder.CloseElement();
        }
        if (!IsReadOnly)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "mud-table-cell");
            RenderAddRowButton(builder, tableFieldSet);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private void RenderTableRow(RenderTreeBuilder builder, AnswerRowItem row, TableFieldSet tableFieldSet)
    {
        builder.OpenComponent<AnswerRowComponent>(0);
        // Keyed by the row's answer, so a deleted row takes its component with it.
        builder.SetKey(row.Answer);
        builder.AddAttribute(1, "AnswerRow", row);
        // Removes this exact row object, which also covers unsaved rows that the service's
        // Guid-based AnswerDeleted event cannot identify.
        builder.AddAttribute(2, "AnswerDeleted", EventCallback.Factory.Create(this, () => RemoveAnswerRowItem(row)));
        builder.AddAttribute(3, "Class", "mud-table-row");
        builder.AddAttribute(4, "Service", Service);
        builder.AddAttribute(5, "IsReadOnly", IsReadOnly);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(cells =>
        {
            foreach (var field in Question.Fields)
            {
                cells.OpenElement(7, "div");
                cells.AddAttribute(8, "class", "mud-table-cell");
                cells.OpenComponent<FieldComponent>(9);
                cells.AddAttribute(10, "Field", field);
                cells.AddAttribute(11, "ShowLabel", false);
                cells.AddAttribute(12, "ReadOnly", IsReadOnly);
                cells.CloseComponent();
                cells.CloseElement();
            }
            if (!IsReadOnly)
            {
                cells.OpenElement(13, "div");
                cells.AddAttribute(14, "class", "mud-table-cell");
                RenderButtonGroup(cells, buttons =>
                {
                    if (Question.EnableTeamRatingReview && row.AnswerId.HasValue)
                    {
                        buttons.OpenRegion(15);
                        RenderRowRating(buttons, row);
                        buttons.CloseRegion();
                    }
                    buttons.OpenComponent<AnswerRowDeleteButtonComponent>(16);
                    // For example, with MinRows 2, two rows disable delete and three rows enable
                    // it. A null MinRows never disables it.
                    buttons.AddAttribute(17, "DeleteDisabled", tableFieldSet.MinRows.HasValue && _rows.Count <= tableFieldSet.MinRows);
                    buttons.CloseComponent();
                    buttons.OpenComponent<StatusButtonComponent>(18);
                    buttons.CloseComponent();
                });
                cells.CloseElement();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Draws SharedHeader first, then the question text and optional description on the left and
    /// the caller's buttons on the right. The buttons are skipped when the component is read-only.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder, RenderFragment buttons)
    {
        builder.AddContent(0, SharedHeader);
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "d-flex justify-space-between");
        builder.OpenElement(3, "div");
        builder.OpenComponent<MudText>(4);
        builder.AddAttribute(5, "Typo", TextTypo);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(text =>
        {
            text.AddContent(7, Question.Text);
            // The share icon appears only when at least one data share was passed.
            if (DataShares != null && DataShares.Any())
            {
                text.OpenComponent<SharedQuestionsIconComponent>(8);
                text.AddAttribute(9, "Shares", DataShares);
                text.CloseComponent();
            }
        }));
        builder.CloseComponent();
        if (!string.IsNullOrWhiteSpace(Question.Description))
        {
            builder.OpenComponent<MudText>(10);
            builder.AddAttribute(11, "Typo", DescriptionTypo);
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(text => text.AddContent(13, Question.Description)));
            builder.CloseComponent();
        }
        builder.CloseElement();
        if (!IsReadOnly)
        {
            builder.OpenElement(14, "div");
            RenderButtonGroup(builder, buttons);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private static void RenderButtonGroup(RenderTreeBuilder builder, RenderFragment buttons)
    {
        builder.OpenComponent<MudButtonGroup>(0);
        builder.AddAttribute(1, "Color", Color.Default);
        builder.AddAttribute(2, "Variant", Variant.Text);
        builder.AddAttribute(3, "Size", Size.Small);
        builder.AddAttribute(4, "ChildContent", buttons);
        builder.CloseComponent();
    }

    private void RenderRowRating(RenderTreeBuilder builder, AnswerRowItem row)
    {
        builder.OpenComponent<RatingComponent>(0);
        // Model is null when no review exists yet for this answer. Callers only reach this method
        // for rows with a value in AnswerId.
        builder.AddAttribute(1, "Model", _reviews.FirstOrDefault(p => p.AnswerId == row.AnswerId!.Value)?.Data);
        // The lambda captures the row and reads AnswerId when the rating changes, not when it is
        // rendered.
        builder.AddAttribute(2, "ReviewChanged", EventCallback.Factory.Create<ReviewModel>(this, review => UpdateReview(row.AnswerId!.Value, review)));
        builder.CloseComponent();
    }

    private void RenderPreviousAnswers(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PreviousAnswersComponent>(0);
        builder.AddAttribute(1, "Service", Service);
        builder.AddAttribute(2, "OnApplyAnswer", EventCallback.Factory.Create<IEnumerable<AnswerResponseItem>>(this, OnOldAnswerApplied));
        builder.CloseComponent();
    }

    private void RenderAddRowButton(RenderTreeBuilder builder, TableFieldSet tableFieldSet)
    {
        builder.OpenComponent<MudIconButton>(0);
        builder.AddAttribute(1, "Class", "pa-0");
        builder.AddAttribute(2, "Icon", Icons.Material.Filled.Add);
        // For example, with MaxRows 5, five rows disable the button and four rows enable it. A
        // null MaxRows never disables it.
        builder.AddAttribute(3, "Disabled", tableFieldSet.MaxRows.HasValue && _rows.Count >= tableFieldSet.MaxRows);
        builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddNewRow()));
        // The button text comes from the localizer under the key "Add new row".
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(6, _localizer["Add new row"].Value)));
        builder.CloseComponent();
    }

    /// <summary>
    /// A row in the answer list, holding the saved answer id (null until the answer is stored) and
    /// its field data. Equality looks only at AnswerId, so all unsaved rows count as equal to one
    /// another; RemoveAnswerRowItem therefore finds the row to remove by reference.
    /// </summary>
    public class AnswerRowItem : IEquatable<AnswerRowItem?>
    {
        /// <summary>
        /// Null until the answer is stored; a value marks a saved row that can be reviewed and
        /// deleted through the service.
        /// </summary>
        public Guid? AnswerId { get; set; }

        public AnswerRowModel Answer { get; set; } = default!;

        public override bool Equals(object? obj)
        {
            return Equals(obj as AnswerRowItem);
        }

        public bool Equals(AnswerRowItem? other)
        {
            return other is not null &&
                   EqualityComparer<Guid?>.Default.Equals(AnswerId, other.AnswerId);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(AnswerId, Answer);
        }

        public static bool operator ==(AnswerRowItem? left, AnswerRowItem? right)
        {
            // Two nulls compare equal, and a null compared with an item is not equal, following
            // EqualityComparer's handling of null.
            return EqualityComparer<AnswerRowItem>.Default.Equals(left, right);
        }

        public static bool operator !=(AnswerRowItem? left, AnswerRowItem? right)
        {
            return !(left == right);
        }
    }
}
