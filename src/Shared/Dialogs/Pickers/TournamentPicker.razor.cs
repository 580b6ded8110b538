/*
 * Shows a dialog where the user pages, sorts and searches tournaments fetched through MediatR,
 * picks one row and returns it as the dialog result. LoadAsync builds each page query from the
 * table state and the stored search text. OnSearch stores new text and reloads the table. A row
 * click stores the selection, which RowClass highlights and Submit hands back.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Matchdata.Queries;
using Welvevex.Matchreporting.Client.Extensions.Query;
using System;
using System.Threading.Tasks;

namespace Welvevex.Matchreporting.Client.Shared.Dialogs.Pickers;

public partial class TournamentPicker
{
    #region Parameters

    [CascadingParameter]
    private MudDialogInstance MudDialog { get; set; }

    [Parameter]
    public bool WithSnapshotsOnly { get; set; } = false;
    #endregion

    [Inject] private IStringLocalizer<TournamentPicker> _localizer { get; set; }
    [Inject] private IMediator _mediator { get; set; }
    [Inject] private ISnackbar _snackBar { get; set; }

    private MudTable<GetPagedTournamentsResponse> _table;

    private string _searchString = "";

    private GetPagedTournamentsResponse _selectedTournamentItem;

    /// <summary>
    /// Becomes true once a row is clicked. Nothing here clears the selection, so it stays set
    /// across searches and reloads.
    /// </summary>
    private bool IsValid => _selectedTournamentItem is not null;

    private void Cancel()
    {
        MudDialog.Cancel();
    }

    private async Task<TableData<GetPagedTournamentsResponse>> LoadAsync(TableState state, CancellationToken cancellationToken)
    {
        var request = new GetPagedTournamentsQuery()
        {
            PageNumber = state.Page,
            PageSize = state.PageSize,
            OrderBy = state.GetOrderBy()
        };

        // Blank or whitespace-only text leaves SearchString unset, so the query runs unfiltered.
        if (!string.IsNullOrWhiteSpace(_searchString))
        {
            request.SearchString = _searchString;
        }
        var response = await _mediator.Send(request, cancellationToken);

        if (response.Succeeded)
        {
            return new TableData<GetPagedTournamentsResponse>()
            {
                TotalItems = response.TotalCount,
                Items = response.Data
            };
        }
        // On failure, each message is shown as an error snackbar and an empty TableData is
        // returned, so the table shows no rows rather than throwing.
        foreach (string message in response.Messages)
        {
            _snackBar.Add(message, Severity.Error);
        }
        return new TableData<GetPagedTournamentsResponse>();
    }

    private async Task OnSearch(string text)
    {
        // The text is stored before the reload so the next LoadAsync call reads the new filter.
        _searchString = text;
        await _table.ReloadServerData();
    }

    private void OnTournamentClicked(TableRowClickEventArgs<GetPagedTournamentsResponse> row)
    {
        _selectedTournamentItem = row.Item;
    }

    private string RowClass(GetPagedTournamentsResponse rowItem, int rowIndex)
    {
        // Rows are matched by TournamentId, not by reference, so the highlight survives a reload
        // that returns new instances.
        if (_selectedTournamentItem != null && _selectedTournamentItem.TournamentId == rowItem.TournamentId)
        {
            return "selected";
        }
        else
        {
            return "";
        }
    }

    /// <summary>
    /// The result carries whatever is selected, which is null if no row was clicked.
    /// </summary>
    private void Submit() => MudDialog.Close(DialogResult.Ok(_selectedTournamentItem));
}
