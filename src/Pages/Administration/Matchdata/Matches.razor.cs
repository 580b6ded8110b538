/*
 * Shows one tournament's matches in a server-paged table and navigates to a match when one is
 * picked. LoadMatchesAsync has the signature of a MudTable server-data loader. It records which
 * tournament it loaded, sends a paged query through the mediator and hands the result to the
 * snackbar. OnParametersSetAsync compares that record with the route's TournamentId and reloads
 * the table when they differ.
 */
namespace Welvevex.Matchreporting.Client.Pages.Administration.Matchdata;

using Application.Features.Matchdata.Queries;
using Extensions;
using Extensions.Query;
using Infrastructure.Managers.Files;
using Infrastructure.Managers.PageHistory;
using Infrastructure.Managers.Preferences;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using Welvevex.Matchreporting.Application.Wrapper;
using Shared.Common;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Blazored.LocalStorage;

[Route("/Administration/tournaments/{TournamentId}/matches")]
public partial class Matches : ComponentBase
{
    #region Variables and properties

    [Inject] private IStringLocalizer<Matches> _localizer { get; set; }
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

    [Parameter]
    public string TournamentId { get; set; }

    /// <summary>
    /// The tournament the table last loaded, so a new TournamentId reloads it.
    /// </summary>
    string _loadedTournamentId;
    /// <summary>
    /// Null until the table reference is assigned, so OnParametersSetAsync skips reloading before
    /// then.
    /// </summary>
    MudTable<GetPagedMatchesResponse> _matchTable;

    /// <summary>
    /// A new list is built on every read, with one crumb back to the tournaments list.
    /// </summary>
    public List<BreadcrumbItem> CurrentBreadcrumbs => new List<BreadcrumbItem>
    {
        new BreadcrumbItem(_localizer["Tournaments"].ToString(), "/Administration/tournaments/", false),
    };

    #endregion

    #region Lifecycle methods

    protected override async Task OnParametersSetAsync()
    {
        // The same instance is reused when the route moves to another tournament's matches; the
        // table then has to load the new tournament.
        if (_matchTable != null && _loadedTournamentId != TournamentId)
        {
            // Reloading runs the table's loader again, which updates _loadedTournamentId to the
            // new TournamentId.
            await _matchTable.ReloadServerData();
        }
    }

    #endregion

    #region Methods

    private async Task<TableData<GetPagedMatchesResponse>> LoadMatchesAsync(TableState state, CancellationToken cancellationToken)
    {
        // This is set before the request, so a failed load still counts as loaded and is not
        // retried on every parameter change.
        _loadedTournamentId = TournamentId;
        var query = new GetPagedMatchesQuery
        {
            PageNumber = state.Page,
            PageSize = state.PageSize,
            OrderBy = state.GetOrderBy(),
            TournamentId = TournamentId
        };

        var response = await _mediator.Send(query, cancellationToken);
        // When PublishResult returns false, the table gets empty data instead of the failed
        // response.
        if (!_snackBar.PublishResult(response)) return new TableData<GetPagedMatchesResponse>();

        return new TableData<GetPagedMatchesResponse>
        {
            TotalItems = response.TotalCount,
            Items = response.Data
        };
    }

    public void OnMatchClicked(string tournamentId, int matchId)
    {
        // forceLoad false keeps client-side routing, and replace false adds a history entry;
        // tournament "7" and match 12 give /Administration/tournaments/7/matches/12.
        _navigationManager.NavigateTo($"/Administration/tournaments/{tournamentId}/matches/{matchId}", false, false);
    }

    #endregion
}
