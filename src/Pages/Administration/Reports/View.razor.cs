/*
 * Backs a server-paged report table: the MudTable calls LoadAsync with its paging and sort state,
 * which builds a paged reports query and sends it through the mediator. Search text is stored in a
 * field and the table is then told to reload, so the next LoadAsync call picks it up. On failure
 * each returned message is shown as an error snackbar and the table gets an empty result.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Queries;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;

namespace Welvevex.Matchreporting.Client.Pages.Administration.Reports;

public partial class View
{
    [Inject] private IStringLocalizer<View> _localizer { get; set; } = default!;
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

    private MudTable<GetPagedReportsResponse> _table = default!;
    private string _searchString = "";

    private async Task<TableData<GetPagedReportsResponse>> LoadAsync(TableState state, CancellationToken token)
    {
        var request = new GetPagedReportsQuery()
        {
            PageNumber = state.Page,
            PageSize = state.PageSize,
            OrderBy = state.SortDirection != SortDirection.None ? new[] {$"{state.SortLabel} {state.SortDirection}"} : Array.Empty<string>()
        };
        // Blank or whitespace-only text leaves SearchString unset, so clearing the search box
        // lists all reports.
        if (!string.IsNullOrWhiteSpace(_searchString))
        {
            request.SearchString = _searchString;
        }

        var response = await _mediator.Send(request, token);
        if (response.Succeeded)
        {
            return new TableData<GetPagedReportsResponse>
            {
                TotalItems = response.TotalCount,
                Items = response.Data
            };
        }

        foreach (var message in response.Messages)
        {
            _snackBar.Add(message, Severity.Error);
        }

        // Empty result with no items and a default total count.
        return new TableData<GetPagedReportsResponse>();
    }

    private async Task OnSearch(string text)
    {
        // Set before reloading because LoadAsync reads the field during the reload.
        _searchString = text;
        await Refresh();
    }

    private async Task Refresh()
    {
        // Makes the table call LoadAsync again with its current paging and sort state.
        await _table.ReloadServerData();
    }
}
