/*
 * A page for one match that loads the match, its personnel, the caller's report permissions and
 * the match's reports through a single mediator query, then lists the reports as cards.
 * `OnInitialized` starts `LoadAsync`, which fills the shared fields `_match`, `_personnel`,
 * `_permissions` and `_items` and clears `_isLoading`. The render methods read those same fields.
 * The tree is built by hand: a toolbar with the title and an admin-only download button, then a
 * grid. While `_isLoading` is true the grid holds skeleton placeholders; afterwards it holds the
 * match summary and one card per report. Clicking a report card or its button navigates to that
 * report's own page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Models;
using Welvevex.Matchreporting.Application.Features.Models.Matches;
using Welvevex.Matchreporting.Application.Features.Reporting.Queries;
using Welvevex.Matchreporting.Client.Extensions;
using Welvevex.Matchreporting.Client.Extensions.Reports;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Client.Shared.Common;
using Welvevex.Matchreporting.Client.Shared.Matches;
using Welvevex.Matchreporting.Client.Shared.Reports;
using Welvevex.Matchreporting.Shared.Requests.Identity;
using System.Collections.ObjectModel;

namespace Welvevex.Matchreporting.Client.Pages.Reports;

/// <summary>
/// The route constraint `int` means a non-numeric segment does not match this page at all, so
/// `MatchId` is always a parsed integer here.
/// </summary>
[Authorize(Policy = "MATCHREPORTING.USER")]
[Route("/matches/{MatchId:int}/")]
public class Match : ComponentBase
{
    /// <summary>
    /// Bound from the route segment and read only when `LoadAsync` builds its query.
    /// </summary>
    [Parameter]
    public int MatchId { get; set; }

    [Inject]
    private IStringLocalizer<Match> _localizer { get; set; } = null!;

    [Inject]
    private PageHistoryManager _pageHistory { get; set; } = null!;

    [Inject]
    private IJSRuntime _jsRuntime { get; set; } = null!;

    [Inject]
    private ILocalStorageService _localStorage { get; set; } = null!;

    [Inject]
    private ClientPreferenceManager _clientPreferenceManager { get; set; } = null!;

    [Inject]
    private HttpClient _httpClient { get; set; } = null!;

    [Inject]
    private IDialogService _dialogService { get; set; } = null!;

    [Inject]
    private ISnackbar _snackBar { get; set; } = null!;

    [Inject]
    private IAuthorizationService _authorizationService { get; set; } = null!;

    [Inject]
    private NavigationManager _navigationManager { get; set; } = null!;

    [Inject]
    private IFileStorageManager _fileManager { get; set; } = null!;

    [Inject]
    private IMediator _mediator { get; set; } = null!;

    /// <summary>
    /// Stays null until a successful load. The renderer uses null to fall back to the generic title
    /// and to skip the match summary.
    /// </summary>
    private MatchModel? _match;

    /// <summary>
    /// Starts true so the first render, which runs before the query completes, shows the skeleton
    /// layout rather than an empty list.
    /// </summary>
    private bool _isLoading = true;

    /// <summary>
    /// `LoadAsync` adds to this collection without clearing it, so each call appends the returned
    /// reports to whatever the collection already holds.
    /// </summary>
    private ObservableCollection<ReportResponseItem> _items = new ObservableCollection<ReportResponseItem>();

    /// <summary>
    /// Passed unchanged to the match summary component. It remains null if the load failed.
    /// </summary>
    private IEnumerable<PersonnelModel>? _personnel;

    /// <summary>
    /// Read in two places: any entry with `IsAdmin` reveals the download button, and
    /// `PermissionsExtensions.CanEdit` picks the Edit or View label per report.
    /// </summary>
    private IEnumerable<ReportAccessPermissions>? _permissions;

    /// <summary>
    /// Handler for the toolbar download button. It opens a `DocumentComponent` dialog titled with
    /// the localized "Download center" text and hands it the current `_match` as its `Model`
    /// parameter.
    /// </summary>
    private async void InvokeDocumentModal()
    {
        await _dialogService.InvokeModal<DocumentComponent>(_localizer["Download center"], new DialogParameters { { "Model", _match } });
    }

    /// <summary>
    /// Runs the query and copies the results into the page's fields. On failure, each returned
    /// message becomes an error snackbar and the fields keep their previous values. Either way
    /// loading ends and a re-render is requested.
    /// </summary>
    public async Task LoadAsync()
    {
        // Any render that happens while the query is pending will show the skeleton layout.
        _isLoading = true;

        var response = await _mediator.Send(new GetReportsByMatchIdQuery { MatchId = MatchId });
        // `Succeeded` alone chooses the branch. `Data` is only read on success.
        if (response.Succeeded)
        {
            _match = response.Data.Match;
            _personnel = response.Data.Personnel;
            _permissions = response.Data.Permissions;

            // Reports are added one at a time in the order the response lists them, which is the
            // order the cards are drawn.
            foreach (var item in response.Data.Reports)
            {
                _items.Add(item);
            }
        }
        else
        {
            foreach (var message in response.Messages)
            {
                _snackBar.Add(message, Severity.Error);
            }
        }

        // Cleared on both paths. After a failure the page therefore leaves the skeletons and shows
        // the reports view, which with no match and no items holds only the "No data found."
        // message.
        _isLoading = false;

        // `OnInitialized` returns to the framework at its first await, and the first render
        // happens then. Without this call, the data that arrives afterwards would not be drawn
        // until some other event triggered a render.
        StateHasChanged();
    }

    /// <summary>
    /// Overrides the synchronous lifecycle hook, so the framework does not wait for `LoadAsync`.
    /// The page renders immediately in its loading state.
    /// </summary>
    protected override async void OnInitialized()
    {
        await LoadAsync();
    }

    /// <summary>
    /// Shared by the whole-card click and the card's button. Both lead to the same `/reports/{id}`
    /// address.
    /// </summary>
    public void OnReportClicked(Guid reportId)
    {
        _navigationManager.NavigateTo($"/reports/{reportId}");
    }

    /// <summary>
    /// Sequence numbers are constant literals per call site. Blazor's diff uses them to match
    /// frames between renders, so they must not be computed or reordered at runtime.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageToolbar>(0);
        // Before a match is loaded the title is the localized "Matchreports" text; afterwards it
        // is the match's abbreviated string.
        builder.AddAttribute(1, "Title", _match == null ? _localizer["Matchreports"].Value : _match.ToAbbrString());
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(toolbar =>
        {
            // Before loading finishes `_permissions` is null, so the download button appears only
            // after a load that returned at least one admin permission.
            if (_permissions != null && _permissions.Any(p => p.IsAdmin))
            {
                toolbar.OpenComponent<MudTooltip>(3);
                toolbar.AddAttribute(4, "Text", _localizer["Download center"].Value);
                toolbar.AddAttribute(5, "ChildContent", (RenderFragment)(tooltip =>
                {
                    tooltip.OpenComponent<MudIconButton>(6);
                    tooltip.AddAttribute(7, "Icon", Icons.Material.Filled.FileDownload);
                    tooltip.AddAttribute(8, "Color", Color.Primary);
                    tooltip.AddAttribute(9, "Size", Size.Small);
                    // Passing `this` as the receiver ties the callback to this component, so the
                    // component re-renders after the handler runs.
                    tooltip.AddAttribute(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, InvokeDocumentModal));
                    tooltip.AddAttribute(11, "Class", "me-2");
                    tooltip.CloseComponent();
                }));
                toolbar.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudGrid>(12);
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(grid =>
        {
            // `_isLoading` alone selects between the two layouts, and it is re-evaluated on every
            // render.
            if (_isLoading)
            {
                BuildLoadingContent(grid);
            }
            else
            {
                BuildReportsContent(grid);
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Draws three full-width grid items. The first is a card whose header holds one skeleton bar.
    /// The second is a card with three skeleton lines plus two button-shaped skeletons in its
    /// actions. The third is a centered indeterminate spinner.
    /// </summary>
    private void BuildLoadingContent(RenderTreeBuilder grid)
    {
        grid.OpenComponent<MudItem>(0);
        // `xs` 12 spans all twelve columns of the `MudGrid` from the smallest breakpoint up, so
        // each item takes a full row.
        grid.AddAttribute(1, "xs", 12);
        grid.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudCard>(3);
            item.AddAttribute(4, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardHeader>(5);
                card.AddAttribute(6, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudSkeleton>(7);
                    header.AddAttribute(8, "Width", "30%");
                    header.AddAttribute(9, "Height", "42px;");
                    header.CloseComponent();
                }));
                card.CloseComponent();
            }));
            item.CloseComponent();
        }));
        grid.CloseComponent();

        grid.OpenComponent<MudItem>(10);
        grid.AddAttribute(11, "xs", 12);
        grid.AddAttribute(12, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudCard>(13);
            item.AddAttribute(14, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardContent>(15);
                card.AddAttribute(16, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<MudSkeleton>(17);
                    content.AddAttribute(18, "Width", "30%");
                    content.AddAttribute(19, "Height", "42px;");
                    content.CloseComponent();
                    content.OpenComponent<MudSkeleton>(20);
                    content.AddAttribute(21, "Width", "80%");
                    content.CloseComponent();
                    content.OpenComponent<MudSkeleton>(22);
                    content.AddAttribute(23, "Width", "100%");
                    content.CloseComponent();
                }));
                card.CloseComponent();
                card.OpenComponent<MudCardActions>(24);
                card.AddAttribute(25, "ChildContent", (RenderFragment)(actions =>
                {
                    actions.OpenComponent<MudSkeleton>(26);
                    actions.AddAttribute(27, "Width", "64px");
                    actions.AddAttribute(28, "Height", "40px");
                    actions.AddAttribute(29, "Class", "ml-2");
                    actions.CloseComponent();
                    actions.OpenComponent<MudSkeleton>(30);
                    actions.AddAttribute(31, "Width", "105px");
                    actions.AddAttribute(32, "Height", "40px");
                    actions.AddAttribute(33, "Class", "ml-3");
                    actions.CloseComponent();
                }));
                card.CloseComponent();
            }));
            item.CloseComponent();
        }));
        grid.CloseComponent();

        grid.OpenComponent<MudItem>(34);
        grid.AddAttribute(35, "xs", 12);
        grid.AddAttribute(36, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenElement(37, "div");
            item.AddAttribute(38, "class", "d-flex flex-row justify-center");
            item.OpenComponent<MudProgressCircular>(39);
            item.AddAttribute(40, "Color", Color.Primary);
            item.AddAttribute(41, "Size", Size.Large);
            item.AddAttribute(42, "Indeterminate", true);
            item.CloseComponent();
            item.CloseElement();
        }));
        grid.CloseComponent();
    }

    /// <summary>
    /// Emits the match summary if one was loaded, then a card per report, then an empty-state
    /// message when there are no reports.
    /// </summary>
    private void BuildReportsContent(RenderTreeBuilder grid)
    {
        // After a failed load `_match` is null, so the summary is skipped while any previously
        // held reports are still listed.
        if (_match != null)
        {
            grid.OpenComponent<MudItem>(0);
            grid.AddAttribute(1, "xs", 12);
            grid.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<ViewMatchComponent>(3);
                item.AddAttribute(4, "Model", _match);
                item.AddAttribute(5, "Personnel", _personnel);
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }

        // Every iteration reuses sequence numbers 6 to 40. No key is set, so cards are matched to
        // earlier renders by their position in the list.
        foreach (var report in _items)
        {
            grid.OpenComponent<MudItem>(6);
            grid.AddAttribute(7, "xs", 12);
            grid.AddAttribute(8, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudCard>(9);
                item.AddAttribute(10, "Class", "clickable");
                // A C# `foreach` variable is fresh for each iteration, so each card's lambda
                // captures its own `report` and navigates to that report's id.
                item.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnReportClicked(report.ReportId)));
                item.AddAttribute(12, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudCardContent>(13);
                    card.AddAttribute(14, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<MudText>(15);
                        content.AddAttribute(16, "Typo", Typo.h2);
                        content.AddAttribute(17, "ChildContent", (RenderFragment)(text => text.AddContent(18, report.Title)));
                        content.CloseComponent();
                        content.OpenComponent<MudText>(19);
                        content.AddAttribute(20, "Typo", Typo.body2);
                        content.AddAttribute(21, "ChildContent", (RenderFragment)(text => text.AddContent(22, report.Description)));
                        content.CloseComponent();
                    }));
                    card.CloseComponent();
                    card.OpenComponent<MudCardActions>(23);
                    card.AddAttribute(24, "ChildContent", (RenderFragment)(actions =>
                    {
                        actions.OpenComponent<MudGrid>(25);
                        actions.AddAttribute(26, "Justify", Justify.SpaceBetween);
                        actions.AddAttribute(27, "ChildContent", (RenderFragment)(actionGrid =>
                        {
                            actionGrid.OpenComponent<MudItem>(28);
                            actionGrid.AddAttribute(29, "ChildContent", (RenderFragment)(statusItem =>
                            {
                                statusItem.OpenComponent<ReportStatusComponent>(30);
                                statusItem.AddAttribute(31, "Status", report.Status);
                                statusItem.CloseComponent();
                            }));
                            actionGrid.CloseComponent();
                            actionGrid.OpenComponent<MudItem>(32);
                            actionGrid.AddAttribute(33, "ChildContent", (RenderFragment)(buttonItem =>
                            {
                                buttonItem.OpenComponent<MudButton>(34);
                                buttonItem.AddAttribute(35, "Ripple", false);
                                buttonItem.AddAttribute(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnReportClicked(report.ReportId)));
                                buttonItem.AddAttribute(37, "Variant", Variant.Filled);
                                // The button color follows the report status through the shared
                                // helper, so it matches the status shown beside it.
                                buttonItem.AddAttribute(38, "Color", ReportHelperExtensions.GetColor(report.Status));
                                buttonItem.AddAttribute(39, "ChildContent", (RenderFragment)(button =>
                                    button.AddContent(40, PermissionsExtensions.CanEdit(_permissions, report.ReportId) ? _localizer["Edit"].Value : _localizer["View"].Value)));
                                buttonItem.CloseComponent();
                            }));
                            actionGrid.CloseComponent();
                        }));
                        actions.CloseComponent();
                    }));
                    card.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }

        // Placed after the loop so the message appears below the match summary, which is rendered
        // whenever a match was loaded, even when there are no reports.
        if (!_items.Any())
        {
            // Uses numbers 41 to 45, clear of the loop's range. It appears whenever `_items` is
            // empty, including after a failed load.
            grid.OpenComponent<MudItem>(41);
            grid.AddAttribute(42, "xs", 12);
            grid.AddAttribute(43, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenElement(44, "div");
                item.AddContent(45, _localizer["No data found."].Value);
                item.CloseElement();
            }));
            grid.CloseComponent();
        }
    }
}
