/*
 * Shows the given tournaments in a sortable, paged table inside a dialog and returns the one the
 * user picks. Clicking a row stores it in _selectedTournament. That single field drives the row
 * highlight through RowClass, the read-only summary under the table, and the dialog result in
 * Submit. The markup is built by hand with RenderTreeBuilder, using fixed sequence numbers. The
 * two helper methods wrap their output in regions so they can be reused with different outer
 * numbers. Confirm closes the dialog with the current selection, and Cancel closes it with a
 * cancelled result.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Administration.Automations.Models;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Client.Shared.Common;

namespace Welvevex.Matchreporting.Client.Shared.Administration.Automations
{
    public class AddTournamentModal : ComponentBase
    {
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }
        [Parameter] public IEnumerable<TournamentResponseItem> Tournaments { get; set; }

        /// <summary>
        /// Stays null until the first row click and is replaced by each later click. A null value
        /// hides the summary block and removes every row highlight.
        /// </summary>
        private TournamentResponseItem _selectedTournament;
        [Inject] private IStringLocalizer<AddTournamentModal> _localizer { get; set; }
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
        [Inject] private MediatR.IMediator _mediator { get; set; }

        /// <summary>
        /// Each sequence number is a literal that stays the same across renders, so the diffing can
        /// match frames between renders. The numbers must keep increasing within each builder
        /// scope. When you add markup, give it new numbers rather than renumbering what exists.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudGrid>(2);
                content.AddAttribute(3, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(4);
                    grid.AddAttribute(5, "xs", 12);
                    grid.AddAttribute(6, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTable<TournamentResponseItem>>(7);
                        // The table calls this for every row on every render, so the highlight
                        // follows the current selection without any extra bookkeeping.
                        item.AddAttribute(8, "RowClassFunc", new Func<TournamentResponseItem, int, string>(RowClass));
                        // The callback is created with this component as its receiver, so the
                        // component re-renders after OnTournamentClicked returns. That re-render
                        // shows the highlight and the summary block.
                        item.AddAttribute(9, "OnRowClick", EventCallback.Factory.Create<TableRowClickEventArgs<TournamentResponseItem>>(this, OnTournamentClicked));
                        // The table receives the whole collection in memory, and the sorting and
                        // paging happen on the client over this sequence.
                        item.AddAttribute(10, "Items", Tournaments);
                        item.AddAttribute(11, "HeaderContent", (RenderFragment)(header =>
                        {
                            AddSortableHeader(header, 12, "TournamentId", p => p.TournamentId, null);
                            AddSortableHeader(header, 13, "League", p => p.League, null);
                            // Only Season starts sorted, in descending order, so the table opens
                            // with that order. The other columns stay unsorted until their header
                            // is clicked.
                            AddSortableHeader(header, 14, "Season", p => p.Season, SortDirection.Descending);
                            AddSortableHeader(header, 15, "Name", p => p.Name, null);
                        }));
                        // This is a curried fragment: the table supplies each row's item and gets
                        // back the fragment that renders that row's cells.
                        item.AddAttribute(16, "RowTemplate", (RenderFragment<TournamentResponseItem>)(tournament => row =>
                        {
                            AddCell(row, 17, "TournamentId", tournament.TournamentId);
                            AddCell(row, 18, "League", tournament.League);
                            AddCell(row, 19, "Season", tournament.Season);
                            AddCell(row, 20, "Name", tournament.Name);
                        }));
                        item.AddAttribute(21, "PagerContent", (RenderFragment)(pager =>
                        {
                            pager.OpenComponent<TablePager>(22);
                            pager.CloseComponent();
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    // This block exists only while a selection is present, so sequence numbers 23
                    // to 43 are simply missing on renders without one. Because the numbers stay in
                    // ascending order, the diff still treats the block as an insertion or a
                    // removal.
                    if (_selectedTournament != null)
                    {
                        grid.OpenComponent<MudItem>(23);
                        grid.AddAttribute(24, "xs", 12);
                        grid.AddAttribute(25, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudText>(26);
                            item.AddAttribute(27, "Typo", Typo.h6);
                            item.AddAttribute(28, "ChildContent", (RenderFragment)(text => text.AddContent(29, (string)_localizer["Selected tournament"])));
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();

                        grid.OpenComponent<MudItem>(30);
                        // The widths 2 and 10 add up to the 12-column grid, so the id field and
                        // the tournament description share one line.
                        grid.AddAttribute(31, "xs", 2);
                        grid.AddAttribute(32, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudTextField<string>>(33);
                            item.AddAttribute(34, "Value", _selectedTournament.TournamentId);
                            item.AddAttribute(35, "ReadOnly", true);
                            item.AddAttribute(36, "Label", (string)_localizer["TournamentId"]);
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();

                        grid.OpenComponent<MudItem>(37);
                        grid.AddAttribute(38, "xs", 10);
                        grid.AddAttribute(39, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudField>(40);
                            item.AddAttribute(41, "Label", (string)_localizer["Tournament"]);
                            // The display text comes from the ToString of TournamentResponseItem,
                            // so that method decides what the user sees here.
                            item.AddAttribute(42, "ChildContent", (RenderFragment)(field => field.AddContent(43, _selectedTournament.ToString())));
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();
                    }
                }));
                content.CloseComponent();
            }));
            builder.AddAttribute(44, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(45);
                actions.AddAttribute(46, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(47, "ChildContent", (RenderFragment)(button => button.AddContent(48, (string)_localizer["Cancel"])));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(49);
                actions.AddAttribute(50, "Color", Color.Success);
                actions.AddAttribute(51, "Variant", Variant.Filled);
                actions.AddAttribute(52, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                actions.AddAttribute(53, "ChildContent", (RenderFragment)(button => button.AddContent(54, (string)_localizer["Confirm"])));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wrapping the header in a region keeps its inner sequence numbers, 0 to 7, local. That
        /// lets the same helper be called several times with different outer numbers without
        /// collisions.
        /// </summary>
        private void AddSortableHeader(RenderTreeBuilder builder, int sequence, string sortLabel, Func<TournamentResponseItem, object> sortBy, SortDirection? initialDirection)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(th =>
            {
                th.OpenComponent<MudTableSortLabel<TournamentResponseItem>>(2);
                if (initialDirection.HasValue)
                {
                    th.AddAttribute(3, "InitialDirection", initialDirection.Value);
                }
                th.AddAttribute(4, "SortLabel", sortLabel);
                th.AddAttribute(5, "ChildContent", (RenderFragment)(label => label.AddContent(6, (string)_localizer[sortLabel])));
                // The table holds its items in memory, so it sorts by this value of each row.
                th.AddAttribute(7, "SortBy", sortBy);
                th.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// This is static because it uses no component state. The value is passed as an object, so
        /// AddContent renders its string form, and numbers and text work the same way.
        /// </summary>
        private static void AddCell(RenderTreeBuilder builder, int sequence, string dataLabel, object value)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTd>(0);
            builder.AddAttribute(1, "DataLabel", dataLabel);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(cell => cell.AddContent(3, value)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void OnTournamentClicked(TableRowClickEventArgs<TournamentResponseItem> row)
        {
            _selectedTournament = row.Item;
        }


        private string RowClass(TournamentResponseItem rowItem, int rowIndex)
        {
            // The match is by TournamentId, not by reference. If Tournaments is replaced with new
            // objects, the row whose id equals the stored one is still highlighted. For example, a
            // stored id of "42" highlights whichever row carries "42".
            if (_selectedTournament != null && _selectedTournament.TournamentId == rowItem.TournamentId)
            {
                return "selected";
            }

            // An empty string gives a row no extra class, which is how every row without a match
            // is drawn.
            return "";
        }

        private void Submit()
        {
            // Confirm is never disabled, so pressing it before any row click closes the dialog
            // with an Ok result that carries null.
            MudDialog.Close(DialogResult.Ok(_selectedTournament));
        }

        /// <summary>
        /// The caller receives a cancelled result rather than an Ok result holding null, which lets
        /// it tell a cancel apart from an empty confirm.
        /// </summary>
        private void Cancel() => MudDialog.Cancel();
    }
}
