/*
 * Shows a MudBlazor dialog in which the user picks one match from a server-paged, searchable and
 * sortable table, and returns that match as the dialog result. The table fetches each page through
 * LoadAsync, which sends a GetPagedMatchesQuery through MediatR. The query is built from the table
 * state, the debounced search text and the tournament filter. That filter comes from the
 * TournamentId parameter or, when the parameter is null, from a tournament chosen in a nested
 * TournamentPicker dialog. Changing the search text or the tournament reloads the table through
 * the captured _table reference. Clicking a row stores the selection, which marks the row, shows
 * its details and enables Select, and the render tree is built by hand in C#.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Matchdata.Queries;
using Welvevex.Matchreporting.Application.Features.Models;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Client.Extensions.Query;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Client.Shared.Common;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.JSInterop;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MediatR;

namespace Welvevex.Matchreporting.Client.Shared.Dialogs.Pickers
{
    public class MatchPicker : ComponentBase
    {
        /// <summary>
        /// Cascaded by the MudBlazor dialog host, so Cancel and Submit only work when this
        /// component is opened through IDialogService.
        /// </summary>
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }
        /// <summary>
        /// When set, this fixes the tournament filter and hides the tournament button in the
        /// toolbar. When null, the filter comes from _selectedTournamentItem instead.
        /// </summary>
        [Parameter] public string TournamentId { get; set; }

        /// <summary>
        /// Keys are English display text. IStringLocalizer returns the key itself when no resource
        /// matches, so the untranslated UI still reads correctly.
        /// </summary>
        [Inject] private IStringLocalizer<MatchPicker> _localizer { get; set; }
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
        /// Assigned by the component reference capture in BuildTable, so it is null until the table
        /// has rendered once. The reload callers are only reachable from controls inside the
        /// rendered dialog.
        /// </summary>
        private MudTable<MatchModel> _table;
        /// <summary>
        /// Kept across reloads and filter changes. It can refer to a match that is not on the
        /// current page; then no row is marked, but the details and the Select button stay.
        /// </summary>
        private MatchModel _selectedMatchItem;
        private GetPagedTournamentsResponse _selectedTournamentItem;
        /// <summary>
        /// Starts empty so the first load runs with no search filter.
        /// </summary>
        private string _searchString = "";

        private bool IsValid => _selectedMatchItem != null;

        private void Cancel() => MudDialog.Cancel();

        /// <summary>
        /// The parameter takes precedence over a picked tournament. When both are null the query
        /// gets a null TournamentId.
        /// </summary>
        private string SelectedTournamentId => TournamentId ?? _selectedTournamentItem?.TournamentId;

        /// <summary>
        /// Called by MudTable through ServerData on the first render, on every page or sort change,
        /// and on each ReloadServerData call. Page, size and ordering are taken from the table
        /// state as given.
        /// </summary>
        private async Task<TableData<MatchModel>> LoadAsync(TableState state, CancellationToken cancellationToken)
        {
            GetPagedMatchesQuery request = new()
            {
                PageNumber = state.Page,
                PageSize = state.PageSize,
                OrderBy = state.GetOrderBy(),
                TournamentId = SelectedTournamentId
            };

            // Text that is empty or only whitespace counts as no search, so SearchString keeps its
            // default value.
            if (!string.IsNullOrWhiteSpace(_searchString))
            {
                request.SearchString = _searchString;
            }

            var response = await _mediator.Send(request, cancellationToken);

            // Each response item wraps a match, and only that Match is kept. TotalCount drives the
            // pager: for example, 47 matches at a page size of 10 give 5 pages.
            if (response.Succeeded)
            {
                return new TableData<MatchModel>()
                {
                    TotalItems = response.TotalCount,
                    Items = response.Data.Select(p => p.Match).ToList()
                };
            }

            // On failure, each server message appears as an error snackbar, and an empty TableData
            // is returned so the table shows no rows.
            foreach (var message in response.Messages)
            {
                _snackBar.Add(message, Severity.Error);
            }

            return new TableData<MatchModel>() { };
        }

        /// <summary>
        /// The field is set before reloading because LoadAsync reads _searchString rather than
        /// taking the text as an argument.
        /// </summary>
        private async Task OnSearch(string text)
        {
            _searchString = text;
            await _table.ReloadServerData();
        }

        /// <summary>
        /// Opens the TournamentPicker; a chosen tournament limits the list, cancelling keeps the
        /// current choice.
        /// </summary>
        private async Task PickTournamentAsync()
        {
            IDialogReference dialog = _dialogService.Show<TournamentPicker>(_localizer["Select a tournament"],
                new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true });
            // Only a result that is not cancelled and carries a GetPagedTournamentsResponse
            // changes the filter. Data of any other type is ignored just like a cancel.
            if (await dialog.Result is { Canceled: false, Data: GetPagedTournamentsResponse tournament })
            {
                _selectedTournamentItem = tournament;
                await _table.ReloadServerData();
            }
        }

        /// <summary>
        /// Resetting to null makes SelectedTournamentId null again, so the next load is not limited
        /// to a tournament. The clear button is only rendered when TournamentId is null.
        /// </summary>
        private async Task ClearTournamentAsync()
        {
            _selectedTournamentItem = null;
            await _table.ReloadServerData();
        }

        /// <summary>
        /// The callback is created on this component, so it re-renders afterwards. That updates the
        /// row classes, the detail section and the enabled state of Select.
        /// </summary>
        private void OnMatchClicked(TableRowClickEventArgs<MatchModel> row)
        {
            _selectedMatchItem = row.Item;
        }

        /// <summary>
        /// Rows are compared by MatchId rather than by reference. Each reload creates new
        /// MatchModel instances, so the mark survives a reload when the same match is on the page.
        /// </summary>
        private string RowClass(MatchModel rowItem, int rowIndex) => _selectedMatchItem != null && _selectedMatchItem.MatchId == rowItem.MatchId ? "selected" : "";

        /// <summary>
        /// Returns the selected match as the dialog data. The Select button is disabled while
        /// nothing is selected, so null is not sent from the UI.
        /// </summary>
        private void Submit() => MudDialog.Close(DialogResult.Ok(_selectedMatchItem));

        /// <summary>
        /// Sequence numbers are fixed literals so the Blazor diff can match frames between renders.
        /// Each RenderFragment gets its own builder, so numbering restarts at 0 inside every
        /// fragment.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "TitleContent", (RenderFragment)BuildTitle);
            builder.AddAttribute(2, "DialogContent", (RenderFragment)BuildDialogContent);
            builder.AddAttribute(3, "DialogActions", (RenderFragment)BuildDialogActions);
            builder.CloseComponent();
        }

        private void BuildTitle(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "Typo", Typo.h6);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(text =>
            {
                text.OpenComponent<MudIcon>(0);
                text.AddAttribute(1, "Icon", Icons.Material.Filled.Bolt);
                text.AddAttribute(2, "Class", "mr-3 mb-n1");
                text.CloseComponent();
                text.AddContent(3, _localizer["Select a match"].Value);
            }));
            builder.CloseComponent();
        }

        private void BuildDialogContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(0);
                grid.AddAttribute(1, "xs", 12);
                grid.AddAttribute(2, "ChildContent", (RenderFragment)BuildTable);
                grid.CloseComponent();

                // The detail items use sequence numbers 3 to 11, which are distinct from the table
                // item's 0 to 2. This keeps the diff stable when the block appears or disappears.
                if (_selectedMatchItem != null)
                {
                    grid.OpenComponent<MudItem>(3);
                    grid.AddAttribute(4, "xs", 12);
                    grid.AddAttribute(5, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudText>(0);
                        item.AddAttribute(1, "Typo", Typo.h6);
                        item.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, _localizer["Selected match:"].Value)));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(6);
                    // The widths 2 and 10 add up to the 12-column grid, so the id and the
                    // description share one row.
                    grid.AddAttribute(7, "xs", 2);
                    grid.AddAttribute(8, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<int>>(0);
                        item.AddAttribute(1, "Value", _selectedMatchItem.MatchId);
                        item.AddAttribute(2, "ReadOnly", true);
                        item.AddAttribute(3, "Label", _localizer["MatchId"].Value);
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(9);
                    grid.AddAttribute(10, "xs", 10);
                    grid.AddAttribute(11, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudField>(0);
                        item.AddAttribute(1, "Label", _localizer["Match"].Value);
                        item.AddAttribute(2, "ChildContent", (RenderFragment)(field => field.AddContent(0, _selectedMatchItem.ToDetailedString())));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        private void BuildTable(RenderTreeBuilder builder)
        {
            // The table does no local paging, sorting or filtering; all of it is done server-side
            // through LoadAsync.
            builder.OpenComponent<MudTable<MatchModel>>(0);
            builder.AddAttribute(1, "Hover", true);
            builder.AddAttribute(2, "Elevation", 25);
            builder.AddAttribute(3, "Dense", true);
            builder.AddAttribute(4, "Bordered", true);
            builder.AddAttribute(5, "Striped", true);
            builder.AddAttribute(6, "RowClassFunc", new Func<MatchModel, int, string>(RowClass));
            builder.AddAttribute(7, "OnRowClick", EventCallback.Factory.Create<TableRowClickEventArgs<MatchModel>>(this, OnMatchClicked));
            builder.AddAttribute(8, "ServerData", new Func<TableState, CancellationToken, Task<TableData<MatchModel>>>(LoadAsync));
            builder.AddAttribute(9, "ToolBarContent", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<MudTextField<string>>(0);
                // Typing restarts a 300 ms timer. OnSearch fires with the current text only once
                // the user pauses, which avoids one query per keystroke.
                toolbar.AddAttribute(1, "DebounceInterval", 300d);
                toolbar.AddAttribute(2, "OnDebounceIntervalElapsed", EventCallback.Factory.Create<string>(this, OnSearch));
                toolbar.AddAttribute(3, "Placeholder", _localizer["Search for matches"].Value);
                toolbar.AddAttribute(4, "Adornment", Adornment.Start);
                toolbar.AddAttribute(5, "AdornmentIcon", Icons.Material.Filled.Search);
                toolbar.AddAttribute(6, "IconSize", Size.Medium);
                toolbar.AddAttribute(7, "Class", "mt-0 mb-3");
                toolbar.CloseComponent();
                // Without a TournamentId parameter the user can limit the list to one tournament
                // through the TournamentPicker, or clear it to see all matches.
                if (TournamentId == null)
                {
                    toolbar.OpenComponent<MudSpacer>(8);
                    toolbar.CloseComponent();
                    toolbar.OpenComponent<MudButton>(9);
                    toolbar.AddAttribute(10, "Variant", Variant.Outlined);
                    toolbar.AddAttribute(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PickTournamentAsync));
                    toolbar.AddAttribute(12, "ChildContent", (RenderFragment)(button => button.AddContent(0,
                        _selectedTournamentItem?.Name ?? _localizer["All tournaments"].Value)));
                    toolbar.CloseComponent();
                    // The clear icon appears only after a tournament has been picked; clearing
                    // returns the filter to all tournaments.
                    if (_selectedTournamentItem != null)
                    {
                        toolbar.OpenComponent<MudIconButton>(13);
                        toolbar.AddAttribute(14, "Icon", Icons.Material.Filled.Clear);
                        toolbar.AddAttribute(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearTournamentAsync));
                        toolbar.CloseComponent();
                    }
                }
            }));
            builder.AddAttribute(10, "HeaderContent", (RenderFragment)(header =>
            {
                // The first argument is the sort label the table reports in its state, and the
                // second is the localizer key for the header text. These differ for the team
                // columns, which sort by the team's NameAbbr.
                AddSortHeader(header, "MatchId", "MatchId");
                AddSortHeader(header, "Matchday", "Matchday");
                AddSortHeader(header, "Number", "Number");
                // This is the only column given an initial direction, so the table starts sorted
                // by DateUTC with the newest matches first.
                AddSortHeader(header, "DateUTC", "DateUTC", SortDirection.Descending);
                AddSortHeader(header, "Status", "Status");
                AddSortHeader(header, "HomeTeam.NameAbbr", "HomeTeam");
                AddSortHeader(header, "AwayTeam.NameAbbr", "AwayTeam");
                // Result has no sort label, so this column cannot be sorted.
                header.OpenComponent<MudTh>(20);
                header.AddAttribute(21, "ChildContent", (RenderFragment)(th => th.AddContent(0, _localizer["Result"].Value)));
                header.CloseComponent();
            }));
            // The cells are listed in the same order as the header. The DataLabel values are the
            // labels MudBlazor shows beside each cell in its stacked small-screen layout.
            builder.AddAttribute(11, "RowTemplate", (RenderFragment<MatchModel>)(match => row =>
            {
                AddCell(row, "MatchId", match.MatchId);
                AddCell(row, "Matchday", match.Matchday);
                AddCell(row, "Number", match.Number);
                AddCell(row, "DateUTC", match.DateUTC);
                AddCell(row, "Status", match.Status);
                AddCell(row, "HomeTeam.NameAbbr", match.HomeTeam.NameAbbr);
                AddCell(row, "AwayTeam.NameAbbr", match.AwayTeam.NameAbbr);
                AddCell(row, "Result", match.Result.ToString());
            }));
            builder.AddAttribute(12, "PagerContent", (RenderFragment)(pager =>
            {
                pager.OpenComponent<TablePager>(0);
                pager.CloseComponent();
            }));
            // Stores the rendered table instance so that OnSearch, PickTournamentAsync and
            // ClearTournamentAsync can call ReloadServerData on it.
            builder.AddComponentReferenceCapture(13, value => _table = (MudTable<MatchModel>)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// InitialDirection is added only when one is passed, so every other column keeps
        /// MudBlazor's default unsorted state.
        /// </summary>
        private void AddSortHeader(RenderTreeBuilder builder, string sortLabel, string text, SortDirection? initialDirection = null)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(th =>
            {
                th.OpenComponent<MudTableSortLabel<MatchModel>>(0);
                if (initialDirection.HasValue)
                {
                    th.AddAttribute(1, "InitialDirection", initialDirection.Value);
                }
                th.AddAttribute(2, "SortLabel", sortLabel);
                th.AddAttribute(3, "ChildContent", (RenderFragment)(label => label.AddContent(0, _localizer[text].Value)));
                th.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The value is passed as an object, and AddContent renders its string form. That is how
        /// ints, dates and enums are written into the cell.
        /// </summary>
        private static void AddCell(RenderTreeBuilder builder, string dataLabel, object value)
        {
            builder.OpenComponent<MudTd>(0);
            builder.AddAttribute(1, "DataLabel", dataLabel);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(td => td.AddContent(0, value)));
            builder.CloseComponent();
        }

        private void BuildDialogActions(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddAttribute(1, "DropShadow", false);
            builder.AddAttribute(2, "Variant", Variant.Filled);
            builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(button => button.AddContent(0, _localizer["Cancel"].Value)));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(5);
            builder.AddAttribute(6, "DropShadow", false);
            builder.AddAttribute(7, "Variant", Variant.Filled);
            // This is evaluated on every render, so the button becomes enabled as soon as a row
            // click sets _selectedMatchItem.
            builder.AddAttribute(8, "Disabled", !IsValid);
            builder.AddAttribute(9, "Color", Color.Success);
            builder.AddAttribute(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(button => button.AddContent(0, _localizer["Select"].Value)));
            builder.CloseComponent();
        }
    }
}
