/*
 * Shows a server-paged table of templates and lets the user search, delete or snapshot them. The
 * table calls LoadAsync for each page, which sends a paged query through the mediator with the
 * current search text. OnSearch, Delete and MakeSnapshot all end in Refresh, which makes the table
 * call LoadAsync again, so the search text in _searchString is the only state carried between
 * loads.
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
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Commands;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Queries;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Client.Extensions;
using Welvevex.Matchreporting.Client.Extensions.Query;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;

namespace Welvevex.Matchreporting.Client.Pages.Administration.Templates;

[Route("/administration/templates")]
public partial class View{
    [Inject] private IStringLocalizer<View> _localizer { get; set; }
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
    /// Refresh calls through this reference, so it must be bound to the rendered table first.
    /// </summary>
    private MudTable<TemplateResponseItem> _table;
    /// <summary>
    /// Empty or whitespace means no filter: LoadAsync then leaves SearchString unset on the query.
    /// </summary>
    private string _searchString = "";

    /// <summary>
    /// Server-data callback for the table: it turns the table's paging and sort state into a query
    /// and maps the response to rows plus a total count.
    /// </summary>
    private async Task<TableData<TemplateResponseItem>> LoadAsync(TableState state, CancellationToken cancellationToken){
        var request = new GetPagedTemplatesQuery(){
            PageSize = state.PageSize,
            PageNumber = state.Page,
            OrderBy = state.GetOrderBy()
        };
        if ( !string.IsNullOrWhiteSpace( _searchString ) ){
            request.SearchString = _searchString;
        }

        var response = await _mediator.Send( request, cancellationToken );

        if ( response.Succeeded ){
            return new TableData<TemplateResponseItem>(){ TotalItems = response.TotalCount, Items = response.Data };
        }
        // On failure each error message becomes its own snackbar, and an empty TableData is
        // returned so the table shows no rows.
        foreach ( var message in response.Messages ){
            _snackBar.Add( message, Severity.Error );
        }

        return new TableData<TemplateResponseItem>();
    }

    /// <summary>
    /// Stores the text before reloading, because LoadAsync reads the field, not a parameter.
    /// </summary>
    private async Task OnSearch( string text ){
        _searchString = text;
        await Refresh();
    }

    /// <summary>
    /// Nothing is sent unless the user confirms the dialog.
    /// </summary>
    private async Task Delete( Guid id ){
        if ( await _dialogService.InvokeConfirmationModal( _localizer["Delete"], _localizer["Delete Content"] ) ){
            var response = await _mediator.Send( new DeleteTemplateCommand() { TemplateId = id } );
            // The table reloads only on success; the result message is published either way.
            if ( response.Succeeded ){
                await Refresh();
            }

            _snackBar.PublishResult( response );
        }
    }

    private async Task MakeSnapshot( Guid id ){
        if ( await _dialogService.InvokeConfirmationModal( _localizer["Snapshot Header"], _localizer["Snapshot Content"] ) ){
            var snapshotResult = await _mediator.Send( new MakeSnapshotCommand(){ TemplateId = id } );
            // Here the reload depends on the value PublishResult returns, not on Succeeded
            // directly.
            if ( _snackBar.PublishResult( snapshotResult ) ){
                await Refresh();
            }
        }
    }

    private async Task Refresh(){
        await _table.ReloadServerData();
    }
}
