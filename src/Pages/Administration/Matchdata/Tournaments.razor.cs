/*
 * Handles the Tournaments page's behavior at /Administration/tournaments. It holds the search
 * term, reloads the table when the term changes, opens a tournament's matches page, and fetches
 * each table page by sending a GetPagedTournamentsQuery through MediatR. The table asks
 * LoadTournamentsAsync for data, and the response becomes table rows only when PublishResult
 * returns true.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Matchdata.Queries;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Client.Extensions;
using Welvevex.Matchreporting.Client.Extensions.Query;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Blazored.LocalStorage;
using MediatR;
using Microsoft.JSInterop;

namespace Welvevex.Matchreporting.Client.Pages.Administration.Matchdata
{
    [Route("/Administration/tournaments")]
    public partial class Tournaments
    {
        /// <summary>
        /// Null until the table's first render runs the reference capture.
        /// </summary>
        private MudTable<GetPagedTournamentsResponse>? _tournamentTable;
        [Inject] private IStringLocalizer<Tournaments> _localizer { get; set; } = null!;
        [Inject] private PageHistoryManager _pageHistory { get; set; } = null!;
        [Inject] private IJSRuntime _jsRuntime { get; set; } = null!;
        [Inject] private ILocalStorageService _localStorage { get; set; } = null!;
        [Inject] private ClientPreferenceManager _clientPreferenceManager { get; set; } = null!;
        [Inject] private HttpClient _httpClient { get; set; } = null!;
        [Inject] private IDialogService _dialogService { get; set; } = null!;
        [Inject] private ISnackbar _snackBar { get; set; } = null!;
        [Inject] private IAuthorizationService _authorizationService { get; set; } = null!;
        [Inject] private NavigationManager _navigationManager { get; set; } = null!;
        [Inject] private IFileStorageManager _fileManager { get; set; } = null!;
        [Inject] private IMediator _mediator { get; set; } = null!;
        /// <summary>
        /// Starts empty, so the first load sends no filter. The query and the row highlighters both
        /// read it.
        /// </summary>
        private string _tournamentSearchString = "";

        // Event, fired when the user keys in the search box
        private async Task OnTournamentSearch(string text)
        {
            // Assign before reloading: ReloadServerData calls LoadTournamentsAsync, which reads
            // this field to build the query.
            _tournamentSearchString = text;
            await _tournamentTable!.ReloadServerData();
        }
        public void OnTournamentClicked(string tournamentId)
        {
            // For tournamentId "42" this navigates to /Administration/tournaments/42/matches.
            _navigationManager.NavigateTo($"/Administration/tournaments/{tournamentId}/matches");
        }
        /// <summary>
        /// MudTable calls this as its ServerData callback on the first load, on page or sort
        /// changes and on ReloadServerData. The state's page number, page size and sort order are
        /// passed through as they are. The table cancels the token when a newer load starts or the
        /// table goes away.
        /// </summary>
        private async Task<TableData<GetPagedTournamentsResponse>> LoadTournamentsAsync(TableState state, CancellationToken cancellationToken)
        {
            // MudBlazor's TableState.Page is zero-based, so the first page goes out as PageNumber
            // 0. The sort comes from the clicked header's SortLabel and direction through
            // GetOrderBy.
            GetPagedTournamentsQuery request = new()
            {
                PageNumber = state.Page,
                PageSize = state.PageSize,
                OrderBy = state.GetOrderBy(),
                SearchString = _tournamentSearchString
            };

            // Check for search string
            if (!string.IsNullOrWhiteSpace(_tournamentSearchString))
            {
                request.SearchString = _tournamentSearchString;
            }

            // Request tournaments
            PaginatedResult<GetPagedTournamentsResponse> response = await _mediator.Send(request, cancellationToken);

            // When PublishResult returns true, TotalCount sizes the pager and Data fills the rows.
            if (_snackBar.PublishResult(response))
            {
                return new TableData<GetPagedTournamentsResponse>
                {
                    TotalItems = response.TotalCount,
                    Items = response.Data
                };
            }

            // Otherwise an empty TableData with zero items is returned, so the table shows its
            // NoRecordsContent.
            return new TableData<GetPagedTournamentsResponse>();
        }
    }
}
