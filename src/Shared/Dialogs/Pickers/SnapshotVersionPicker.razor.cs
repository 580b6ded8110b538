/*
 * Lets the user pick one snapshot of a template inside a MudBlazor dialog. The table loads
 * snapshots through MediatR, using the table's sort order and the current search text. Clicking a
 * row stores it as the selection, which drives row highlighting and IsValid. Submit closes the
 * dialog with that item, while a failed query shows each message as an error snackbar.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Queries;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Client.Extensions.Query;

namespace Welvevex.Matchreporting.Client.Shared.Dialogs.Pickers;

public partial class SnapshotVersionPicker
{
    [Inject] private MediatR.IMediator _mediator { get; set; } = default!;
    [Inject] private ISnackbar _snackBar { get; set; } = default!;
    [Inject] private IStringLocalizer<SnapshotPicker> _localizer { get; set; } = default!;

    [CascadingParameter] private MudDialogInstance MudDialog { get; set; } = default!;

    [Parameter] public Guid TemplateId { get; set; }

    /// <summary>
    /// Null until a row is clicked, so IsValid stays false until then.
    /// </summary>
    private SnapshotResponseItem? _selectedSnapshotItem;

    private string _searchString = "";

    private bool IsValid => _selectedSnapshotItem is not null;

    private void Cancel() => MudDialog.Cancel();

    private async Task<TableData<SnapshotResponseItem>> LoadSnapshotsAsync(TableState state, CancellationToken cancellationToken)
    {
        var request = new GetSnapshotsForTemplateQuery(TemplateId)
        {
            OrderBy = state.GetOrderBy()
        };

        // Whitespace-only text such as "  " leaves SearchString unset on the query.
        if (!string.IsNullOrWhiteSpace(_searchString))
        {
            request.SearchString = _searchString;
        }

        IResult<IEnumerable<SnapshotResponseItem>> response = await _mediator.Send(request, cancellationToken);

        if (response.Succeeded)
        {
            return new()
            {
                TotalItems = response.Data.Count(),
                Items = response.Data
            };
        }
        else
        {
            foreach (string message in response.Messages)
            {
                _snackBar.Add(message, Severity.Error);
            }
        }

        // Reached only when the query fails, giving the table no rows.
        return new();
    }

    private void OnSnapshotClicked(TableRowClickEventArgs<SnapshotResponseItem> row)
    {
        _selectedSnapshotItem = row.Item;
    }

    private string RowClass(SnapshotResponseItem rowItem, int rowIndex)
    {
        // Rows match by Version rather than by reference, so the highlight survives a reload that
        // returns new objects, and rows sharing a Version are highlighted together.
        return _selectedSnapshotItem is not null
            && _selectedSnapshotItem.Version == rowItem.Version
            ? "selected"
            : string.Empty;
    }

    private void Submit() => MudDialog.Close(DialogResult.Ok(_selectedSnapshotItem));
}
