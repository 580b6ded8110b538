/*
 * Shows a server-paged table of matches, filtered either by a date range or by league, season and
 * round. On start-up it loads the stored page size and starts loading the league list. It then
 * restores the last saved filter, which sets the `_filterDateRange` mode switch. `LoadAsync`,
 * `SaveQuery` and `PushQueryState` all read that switch to decide which set of filter fields they
 * use. `LoadAsync` saves the active filter after each successful fetch, and `PushQueryState` and
 * `ParseQueryParams` carry the same filter to and from the URL query keys from, to, leagueId,
 * season and matchday.
 */
using System.Collections.ObjectModel;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MediatR;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Reporting.Queries;
using Welvevex.Matchreporting.Client.Extensions.Query;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Client.Shared.Common;
using Welvevex.Matchreporting.Client.Extensions.Reports;

namespace Welvevex.Matchreporting.Client.Pages.Reports
{
    [Authorize(Policy = "MATCHREPORTING.USER")]
    public partial class Dashboard
    {
        private const string ReportIcon = Icons.Material.Filled.DynamicForm;

        [Inject]
        private IStringLocalizer<Dashboard> _localizer { get; set; }

        [Inject]
        private PageHistoryManager _pageHistory { get; set; }
        [Inject]
        private Microsoft.JSInterop.IJSRuntime _jsRuntime { get; set; }
        [Inject]
        private Blazored.LocalStorage.ILocalStorageService _localStorage { get; set; }
        [Inject]
        private ClientPreferenceManager _clientPreferenceManager { get; set; }
        [Inject]
        private System.Net.Http.HttpClient _httpClient { get; set; }
        [Inject]
        private IDialogService _dialogService { get; set; }
        [Inject]
        private ISnackbar _snackBar { get; set; }
        [Inject]
        private IAuthorizationService _authorizationService { get; set; }
        [Inject]
        private NavigationManager _navigationManager { get; set; }
        [Inject]
        private Infrastructure.Managers.Files.IFileStorageManager _fileManager { get; set; }

        /// <summary>
        /// Holds the league choices; it starts empty and gets one entry per league returned by
        /// `GetLeaguesQuery`.
        /// </summary>
        private readonly ObservableCollection<LeaguesResponseItem> _leagues = new();

        [Inject]
        private ViewMatchesComponentPreferenceManager _manageSettings { get; set; }

        [Inject]
        private DashboardFilterPreferenceManager _dashboardFilterPreferenceManager { get; set; }

        [Inject]
        private IMediator _mediator { get; set; }

        /// <summary>
        /// The `null!` only silences nullable warnings, so `OnSearchClicked` needs this set before
        /// it runs.
        /// </summary>
        private MudTable<GetPagedMatchesResponse> _matchTable = null!;

        /// <summary>
        /// This default of 25 is replaced in `OnInitializedAsync` by the value stored through
        /// `_manageSettings`.
        /// </summary>
        private int _rowsPerPage = 25;

        /// <summary>
        /// True selects date-range filtering and false selects league filtering; the fields of both
        /// modes are kept, but only the active mode's fields reach the query, the saved preference
        /// and the URL.
        /// </summary>
        private bool _filterDateRange = true;

        private string _matchesSearchString = null!;

        private MudDateRangePicker _picker = null!;
        private DateRange _dateRange = new();

        /// <summary>
        /// League, season and round form a hierarchy, and clearing a level also clears the levels
        /// below it.
        /// </summary>
        private string? _selectedLeagueId;
        private string? _selectedSeason;
        private int? _selectedRound;

        private void OnFilterChanged(bool value)
        {
            if (_filterDateRange != value)
            {
                _filterDateRange = value;
            }
        }
        /// <summary>
        /// Stores the new size so that later visits restore it through `LoadRowsPerPageAsync`.
        /// </summary>
        private async Task OnRowsPerPageChanged(int rowsPerPage)
        {
            _rowsPerPage = rowsPerPage;
            await _manageSettings.SetRowsPerPage(rowsPerPage);
        }
        /// <summary>
        /// This only stores the text; it reaches the server the next time the table reloads, for
        /// example through `OnSearchClicked`.
        /// </summary>
        private void OnMatchSearch(string text)
        {
            _matchesSearchString = text;
        }
        /// <summary>
        /// A null league clears season and round, but choosing a different league keeps the season
        /// already selected.
        /// </summary>
        private void OnLeagueChanged(string leagueId)
        {
            _selectedLeagueId = leagueId;
            if (_selectedLeagueId is null)
            {
                _selectedSeason = null;
                _selectedRound = null;
            }
        }
        private void OnSeasonChanged(string season)
        {
            _selectedSeason = season;
            if (_selectedSeason is null)
            {
                _selectedRound = null;
            }
        }
        private void OnRoundChanged(int? round)
        {
            _selectedRound = round;
        }
        bool _render = false;
        protected override async Task OnInitializedAsync()
        {
            await LoadRowsPerPageAsync();
            // This call is not awaited, so leagues are added to `_leagues` whenever the query
            // completes, which may be after initialisation has moved on.
            LoadLookupDataAsync();
            _render = true;
            // This runs after _render is set, so the saved filter replaces the field defaults:
            // date mode and an empty range.
            await LoadQuery();
        }

        private async Task OnSearchClicked()
        {
            await _matchTable.ReloadServerData();
        }

        private async Task LoadRowsPerPageAsync()
        {
            _rowsPerPage = await _manageSettings.GetRowsPerPage();
        }

        /// <summary>
        /// On a failed response nothing is added and no message is shown, so the league list stays
        /// empty.
        /// </summary>
        private async void LoadLookupDataAsync()
        {
            var response = await _mediator.Send(new GetLeaguesQuery());
            if (response.Succeeded)
            {
                foreach (var league in response.Data)
                {
                    _leagues.Add(league);
                }
            }
        }

        private void FilterDateChanged(DateRange dateRange)
        {
            _dateRange = dateRange;
        }

        /// <summary>
        /// Gives every row the same pointer cursor, whatever the item or index, to match the
        /// row-click navigation.
        /// </summary>
        private static string RowStyle(GetPagedMatchesResponse rowItem, int rowIndex)
        {
            return "cursor: pointer";
        }

        private void OnMatchRowClicked(TableRowClickEventArgs<GetPagedMatchesResponse> row)
        {
            string url = $"/matches/{row.Item.Match.MatchId}";
            _navigationManager.NavigateTo(url);
        }

        /// <summary>
        /// Builds query parameters from the active mode only and passes them to
        /// `ClearQueryAddParams`. In date mode each end of the range is written as yyyy-MM-dd only
        /// if it is set, so a range with only a start yields just from. In league mode, blank
        /// league or season values and a missing round are left out.
        /// </summary>
        public void PushQueryState()
        {
            var queryparams = new Dictionary<string, string?>();
            if (_filterDateRange)
            {
                if (_dateRange.Start is not null)
                {
                    queryparams["from"] = _dateRange.Start?.ToString("yyyy-MM-dd");
                }
                if (_dateRange.End is not null)
                {
                    queryparams["to"] = _dateRange.End?.ToString("yyyy-MM-dd");
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(_selectedLeagueId))
                {
                    queryparams["leagueId"] = _selectedLeagueId;
                } 
                if (!string.IsNullOrWhiteSpace(_selectedSeason))
                {
                    queryparams["season"] = _selectedSeason;
                } 
                if (_selectedRound.HasValue)
                {
                    queryparams["matchday"] = _selectedRound.ToString();
                }
            }
            _navigationManager.NavigateTo(_navigationManager.ClearQueryAddParams(queryparams));
        }
        /// <summary>
        /// Persists only the active mode's values; `LoadAsync` calls this after every successful
        /// fetch.
        /// </summary>
        public async Task SaveQuery()
        {
            if (_filterDateRange)
            {
                await _dashboardFilterPreferenceManager.SaveQuery(_dateRange.Start, _dateRange.End);
            }
            else
            {
                await _dashboardFilterPreferenceManager.SaveQuery(_selectedLeagueId, _selectedSeason, _selectedRound);
            }
        }
        /// <summary>
        /// Sets the filter from the current URL. The season is read only when leagueId is present,
        /// and matchday only when season is also present. A matchday that is not an integer leaves
        /// `_selectedRound` unchanged. Any leagueId switches the page to league mode.
        /// </summary>
        public void ParseQueryParams()
        {
            var uri = _navigationManager.ToAbsoluteUri(_navigationManager.Uri);
            if (Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(uri.Query).TryGetValue("leagueId", out var leagueId))
            {
                _selectedLeagueId = leagueId;
                if (Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(uri.Query).TryGetValue("season", out var season))
                {
                    _selectedSeason = season;
                    if (Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(uri.Query).TryGetValue("matchday", out var matchday))
                    {
                        if (int.TryParse(matchday, out int _matchday))
                        {
                            _selectedRound = _matchday;
                        }
                    }
                }
                _filterDateRange = false;
            }

            // Without a leagueId, the mode keeps its earlier value, so in league mode the date
            // range is left alone.
            if (_filterDateRange)
            {
                // The default window runs from 7 days before to 21 days after today in UTC, 28
                // days in all; an unparsable from or to falls back to its own default without
                // affecting the other.
                DateTime date = DateTime.UtcNow.Date;
                DateTime start = date.AddDays(-7);
                DateTime end = date.AddDays(21);

                if (Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(uri.Query).TryGetValue("from", out var _from))
                {
                    if (DateTime.TryParse(_from, out DateTime dtStart))
                    {
                        start = dtStart;
                    }
                }
                if (Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(uri.Query).TryGetValue("to", out var _to))
                {
                    if (DateTime.TryParse(_to, out DateTime dtEnd))
                    {
                        end = dtEnd;
                    }
                }
                _dateRange = new DateRange(start, end);
            }
        }
        /// <summary>
        /// Saved league settings take precedence: any non-null league id selects league mode, even
        /// when a date range is also stored.
        /// </summary>
        private async Task LoadQuery()
        {
            (string? leagueId, string? season, int? round) = await _dashboardFilterPreferenceManager.GetLeagueFilterSettings();
            if (leagueId is not null)
            {
                _filterDateRange = false;
                _selectedLeagueId = leagueId;
                _selectedSeason = season;
                _selectedRound = round;
            }
            else
            {
                _filterDateRange = true;
                (DateTime? start, DateTime? end) = await _dashboardFilterPreferenceManager.GetDateRangeSettings();
                // One stored endpoint is enough, and the other endpoint stays null in the restored
                // range.
                if (start != null || end != null)
                {
                    _dateRange = new DateRange(start, end);
                }
                else
                {
                    // With today in UTC as day D, the range runs from D-7 to D+21.
                    DateTime date = DateTime.UtcNow.Date;
                    DateTime _start = date.AddDays(-7);
                    DateTime _end = date.AddDays(21);

                    _dateRange = new DateRange(_start, _end);
                }
            }
        }

        /// <summary>
        /// Serves each table page. Every filter field is nulled unless its mode is active, so the
        /// server gets either dates or league, season and matchday, never both. Page number, page
        /// size and ordering come from the table state.
        /// </summary>
        private async Task<TableData<GetPagedMatchesResponse>> LoadAsync(TableState state, CancellationToken cancellationToken)
        {
            var request = new GetPagedMatchesQuery()
            {
                PageNumber = state.Page,
                PageSize = state.PageSize,
                FromDate = !_filterDateRange ? null : _dateRange.Start,
                ToDate = !_filterDateRange ? null : _dateRange.End,
                LeagueId = !_filterDateRange ? _selectedLeagueId : null,
                Season = !_filterDateRange ? _selectedSeason : null,
                Matchday = !_filterDateRange ? _selectedRound : null,
                OrderBy = state.GetOrderBy()
            };

            // Whitespace-only search text is not sent.
            if (!string.IsNullOrWhiteSpace(_matchesSearchString))
            {
                request.SearchString = _matchesSearchString;
            }
            var response = await _mediator.Send(request, cancellationToken);
            if (response.Succeeded)
            {
                // Saving happens only after a successful fetch, so a failed query leaves the
                // stored filter as it was.
                await SaveQuery();
                return new TableData<GetPagedMatchesResponse>
                {
                    TotalItems = response.TotalCount,
                    Items = response.Data
                };
            }
            else
            {
                // Each server message is shown as an error snackbar, and the method then returns
                // an empty `TableData`.
                foreach (var message in response.Messages)
                {
                    _snackBar.Add(message, Severity.Error);
                }
            }

            return new TableData<GetPagedMatchesResponse>();
        }

        /// <summary>
        /// Opens the report page for the given id.
        /// </summary>
        public void OnReportClicked(Guid reportId)
        {
            _navigationManager.NavigateTo($"/reports/{reportId}");
        }
    }
}
