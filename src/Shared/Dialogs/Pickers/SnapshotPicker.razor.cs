/*
 * Shows a dialog in which the user picks one snapshot of a template and returns it to the caller
 * as the dialog result. A server-paged table of templates is filled through a mediator query.
 * Clicking a template row opens a nested table with that template's snapshots, loaded through a
 * second query. Clicking a snapshot shows its details and enables Select, which closes the dialog
 * with that snapshot. The two selection fields exclude each other: setting one clears the other.
 * The nested table is only rendered, and so only loads, while a template is selected. The search
 * text is shared by both queries and by the row highlighting.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Queries;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Client.Extensions.Query;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Client.Shared.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using Microsoft.JSInterop;
using MediatR;

namespace Welvevex.Matchreporting.Client.Shared.Dialogs.Pickers
{
    public class SnapshotPicker : ComponentBase
    {
        /// <summary>
        /// Cascaded by MudBlazor's dialog host, so the component has to be opened through the
        /// dialog service; Cancel and Submit close the dialog through it.
        /// </summary>
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }

        [Parameter] public Guid? TemplateId { get; set; }

        /// <summary>
        /// Copied into every template page query in LoadTemplatesAsync; the component does no
        /// filtering of its own on it.
        /// </summary>
        [Parameter] public bool WithSnapshotsOnly { get; set; }

        [Inject] private IStringLocalizer<SnapshotPicker> _localizer { get; set; }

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
        /// Filled by the reference capture on the outer table during rendering, so OnSearch can ask
        /// that table to reload its server data.
        /// </summary>
        private MudTable<TemplateResponseItem> _table;

        /// <summary>
        /// Starts empty, so the first loads send no search filter. The template query, the snapshot
        /// query and the highlighters in the Title and Description cells all read it.
        /// </summary>
        private string _searchString = "";

        /// <summary>
        /// Cleared whenever a snapshot is clicked, so at most one of the two selection fields is
        /// set at any time.
        /// </summary>
        private TemplateResponseItem _selectedTemplateItem;

        private SnapshotResponseItem _selectedSnapshotItem;

        /// <summary>
        /// Drives the Disabled state of the Select button, so Submit can only be reached once a
        /// snapshot row has been clicked.
        /// </summary>
        private bool IsValid => _selectedSnapshotItem is not null;

        private void Cancel()
        {
            MudDialog.Cancel();
        }

        #region Templates

		/// <summary>
		/// MudTable calls this whenever it needs a page: on first render, on page or sort changes,
		/// and on ReloadServerData. The table state is mapped onto a paged query. On success the
		/// server's TotalCount goes back so the pager can work out its page count. For example,
		/// with a total of 42 and a page size of 10, the pager shows five pages.
		/// </summary>
		private async Task<TableData<TemplateResponseItem>> LoadTemplatesAsync(TableState state, CancellationToken cancellationToken)
        {
            GetPagedTemplatesQuery query = new()
            {
                PageNumber = state.Page,
                PageSize = state.PageSize,
                OrderBy = state.GetOrderBy(),
                WithSnapshotsOnly = WithSnapshotsOnly
            };

            // Whitespace-only input sends no filter. For example, "  " lists every template, while
            // the highlighters still receive the raw text.
            if (!string.IsNullOrWhiteSpace(_searchString)) query.SearchString = _searchString;

            // The table's token goes through to the mediator, so the table can cancel a load it no
            // longer needs.
            PaginatedResult<TemplateResponseItem> response = await _mediator.Send(query, cancellationToken);

            if (response.Succeeded)
                return new TableData<TemplateResponseItem>
                {
                    TotalItems = response.TotalCount,
                    Items = response.Data
                };

            // On failure each server message becomes an error snackbar. An empty TableData is
            // returned so the table shows no rows instead of the previous page.
            foreach (string message in response.Messages) _snackBar.Add(message, Severity.Error);

            return new TableData<TemplateResponseItem>();
        }

        /// <summary>
        /// Raised by the toolbar text field once typing has paused for the debounce interval. The
        /// text has to be stored before the reload, because LoadTemplatesAsync reads the field and
        /// would otherwise query with the previous text.
        /// </summary>
        private async Task OnSearch(string text)
        {
            _searchString = text;

            await _table.ReloadServerData();
        }

        private void OnTemplateClicked(TableRowClickEventArgs<TemplateResponseItem> row)
        {
            // Clearing the snapshot first makes the child-row condition true for this template,
            // which opens its snapshot table. It also disables Select until a snapshot is chosen
            // again.
            _selectedSnapshotItem = null;
            _selectedTemplateItem = row.Item;
        }

        /// <summary>
        /// Template overload of the row class callback. It compares TemplateId values rather than
        /// references, so the highlight survives a reload that brings new item instances. It
        /// returns no class at all once a snapshot has been picked, because that clears the
        /// template selection.
        /// </summary>
        private string RowClass(TemplateResponseItem rowItem, int rowIndex)
        {
            if (_selectedTemplateItem is not null && _selectedTemplateItem.TemplateId == rowItem.TemplateId)
                return "selected";

            return "";
        }

        #endregion

        #region Snapshots

        /// <summary>
        /// Called by the nested snapshot table when it renders. That table only exists while
        /// _selectedTemplateItem is set, which is why the dereference below can rely on it. Paging
        /// fields of the state are not used: the whole list comes back at once, and the count
        /// becomes the total. For example, seven snapshots give TotalItems 7 on one scrolling page.
        /// </summary>
        private async Task<TableData<SnapshotResponseItem>> LoadSnapshotsAsync(TableState state, CancellationToken cancellationToken)
        {
            GetSnapshotsForTemplateQuery query = new(_selectedTemplateItem.TemplateId)
            {
                OrderBy = state.GetOrderBy()
            };

            // The template search text is reused here, so an active template search also filters
            // the snapshot list.
            if (!string.IsNullOrWhiteSpace(_searchString)) query.SearchString = _searchString;

            IResult<IEnumerable<SnapshotResponseItem>> response = await _mediator.Send(query, cancellationToken);

            // Count() walks the returned sequence to get the total, because the query yields a
            // plain IEnumerable rather than a paged result.
            if (response.Succeeded)
                return new TableData<SnapshotResponseItem>
                {
                    TotalItems = response.Data.Count(),
                    Items = response.Data
                };

            // Same failure handling as the template loader: error snackbars plus an empty table.
            foreach (string message in response.Messages) _snackBar.Add(message, Severity.Error);

            return new TableData<SnapshotResponseItem>();
        }

        private void OnSnapshotClicked(TableRowClickEventArgs<SnapshotResponseItem> row)
        {
            // Clearing the template selection closes the nested table, because the child-row
            // condition needs no snapshot to be selected. It also reveals the read-only summary
            // fields and enables Select.
            _selectedTemplateItem = null;
            _selectedSnapshotItem = row.Item;
        }

        /// <summary>
        /// Snapshot overload of the row class callback. It matches on Version alone, which is
        /// enough because only one template's snapshots are listed at a time.
        /// </summary>
        private string RowClass(SnapshotResponseItem rowItem, int rowIndex)
        {
            if (_selectedSnapshotItem is not null && _selectedSnapshotItem.Version == rowItem.Version)
                return "selected";

            return "";
        }

        #endregion

        /// <summary>
        /// The dialog closes with an Ok result that carries the chosen snapshot as its data, for
        /// the caller that opened the dialog to read. The button is disabled while nothing is
        /// selected.
        /// </summary>
        private void Submit()
        {
            MudDialog.Close(DialogResult.Ok(_selectedSnapshotItem));
        }

        /// <summary>
        /// Hand-written render tree in place of Razor markup. Every sequence number is a fixed
        /// literal in rising order so the renderer's diff can match frames between renders. New
        /// elements need new literals, never computed values.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);

            // Title fragment: a bolt icon followed by the localized heading, both inside an h6
            // text.
            builder.AddAttribute(1, "TitleContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudText>(2);
                title.AddAttribute(3, "Typo", Typo.h6);
                title.AddAttribute(4, "ChildContent", (RenderFragment)(titleText =>
                {
                    titleText.OpenComponent<MudIcon>(5);
                    titleText.AddAttribute(6, "Icon", Icons.Material.Filled.Bolt);
                    titleText.AddAttribute(7, "Class", "mr-3 mb-n1");
                    titleText.CloseComponent();
                    titleText.AddContent(9, _localizer["Select a snapshot"].Value);
                }));
                title.CloseComponent();
            }));

            // Dialog body: a grid holding the template table and, once a snapshot is chosen, its
            // read-only details.
            builder.AddAttribute(10, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudGrid>(11);
                content.AddAttribute(12, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(13);
                    grid.AddAttribute(14, "xs", 12);
                    grid.AddAttribute(15, "ChildContent", (RenderFragment)(item =>
                    {
                        // Outer table of templates. Rows come from LoadTemplatesAsync, clicks go
                        // to OnTemplateClicked, and the selected row gets its CSS class from
                        // RowClass.
                        item.OpenComponent<MudTable<TemplateResponseItem>>(16);
                        item.AddAttribute(17, "Hover", true);
                        item.AddAttribute(18, "Elevation", 25);
                        item.AddAttribute(19, "Dense", true);
                        item.AddAttribute(20, "Bordered", true);
                        item.AddAttribute(21, "Striped", true);
                        // The explicit Func type picks the template overload of RowClass out of
                        // the two overloads.
                        item.AddAttribute(22, "RowClassFunc", new Func<TemplateResponseItem, int, string>(RowClass));
                        item.AddAttribute(23, "OnRowClick", EventCallback.Factory.Create<TableRowClickEventArgs<TemplateResponseItem>>(this, OnTemplateClicked));
                        item.AddAttribute(24, "ServerData", new Func<TableState, CancellationToken, Task<TableData<TemplateResponseItem>>>(LoadTemplatesAsync));

                        item.AddAttribute(25, "ToolBarContent", (RenderFragment)(toolBar =>
                        {
                            toolBar.OpenComponent<MudTextField<string>>(26);
                            // 300 ms debounce: OnSearch, and with it a server reload, only runs
                            // after the user stops typing for that long.
                            toolBar.AddAttribute(27, "DebounceInterval", 300d);
                            toolBar.AddAttribute(28, "OnDebounceIntervalElapsed", EventCallback.Factory.Create<string>(this, OnSearch));
                            toolBar.AddAttribute(29, "Placeholder", _localizer["Search for Templates"].Value);
                            toolBar.AddAttribute(30, "Adornment", Adornment.Start);
                            toolBar.AddAttribute(31, "AdornmentIcon", Icons.Material.Filled.Search);
                            toolBar.AddAttribute(32, "IconSize", Size.Medium);
                            toolBar.AddAttribute(33, "Class", "mt-0 mb-3");
                            toolBar.CloseComponent();
                        }));

                        item.AddAttribute(34, "HeaderContent", (RenderFragment)(header =>
                        {
                            header.OpenComponent<MudTh>(35);
                            header.AddAttribute(36, "ChildContent", (RenderFragment)(cell =>
                            {
                                cell.OpenComponent<MudTableSortLabel<TemplateResponseItem>>(37);
                                // The SortLabel text is what the table reports in
                                // TableState.SortLabel when the user sorts by this column, and
                                // GetOrderBy then reads it from the state.
                                cell.AddAttribute(38, "SortLabel", "TemplateId");
                                cell.AddAttribute(39, "ChildContent", (RenderFragment)(label => label.AddContent(40, _localizer["TemplateId"].Value)));
                                cell.CloseComponent();
                            }));
                            header.CloseComponent();

                            header.OpenComponent<MudTh>(42);
                            header.AddAttribute(43, "ChildContent", (RenderFragment)(cell =>
                            {
                                cell.OpenComponent<MudTableSortLabel<TemplateResponseItem>>(44);
                                // The only column with an initial direction, so the first load
                                // already asks for templates ordered by Title, ascending.
                                cell.AddAttribute(45, "InitialDirection", SortDirection.Ascending);
                                cell.AddAttribute(46, "SortLabel", "Title");
                                cell.AddAttribute(47, "ChildContent", (RenderFragment)(label => label.AddContent(48, _localizer["Title"].Value)));
                                cell.CloseComponent();
                            }));
                            header.CloseComponent();

                            header.OpenComponent<MudTh>(50);
                            header.AddAttribute(51, "ChildContent", (RenderFragment)(cell =>
                            {
                                cell.OpenComponent<MudTableSortLabel<TemplateResponseItem>>(52);
                                cell.AddAttribute(53, "SortLabel", "Description");
                                cell.AddAttribute(54, "ChildContent", (RenderFragment)(label => label.AddContent(55, _localizer["Description"].Value)));
                                cell.CloseComponent();
                            }));
                            header.CloseComponent();

                            header.OpenComponent<MudTh>(57);
                            header.AddAttribute(58, "ChildContent", (RenderFragment)(cell =>
                            {
                                cell.OpenComponent<MudTableSortLabel<TemplateResponseItem>>(59);
                                cell.AddAttribute(60, "SortLabel", "Snapshots");
                                cell.AddAttribute(61, "ChildContent", (RenderFragment)(label => label.AddContent(62, _localizer["Snapshots"].Value)));
                                cell.CloseComponent();
                            }));
                            header.CloseComponent();
                        }));

                        // Row template: tableContext is the template item being rendered for that
                        // row.
                        item.AddAttribute(63, "RowTemplate", (RenderFragment<TemplateResponseItem>)(tableContext => row =>
                        {
                            row.OpenComponent<MudTd>(64);
                            row.AddAttribute(65, "DataLabel", "TemplateId");
                            row.AddAttribute(66, "HideSmall", true);
                            row.AddAttribute(67, "ChildContent", (RenderFragment)(cell => cell.AddContent(68, tableContext.TemplateId)));
                            row.CloseComponent();

                            row.OpenComponent<MudTd>(70);
                            row.AddAttribute(71, "DataLabel", "Title");
                            row.AddAttribute(72, "ChildContent", (RenderFragment)(cell =>
                            {
                                cell.OpenComponent<MudHighlighter>(73);
                                cell.AddAttribute(74, "Text", tableContext.Title);
                                // The raw search text is highlighted within the title, matching
                                // what the user typed.
                                cell.AddAttribute(75, "HighlightedText", _searchString);
                                cell.CloseComponent();
                            }));
                            row.CloseComponent();

                            row.OpenComponent<MudTd>(77);
                            row.AddAttribute(78, "DataLabel", "Description");
                            row.AddAttribute(79, "HideSmall", true);
                            row.AddAttribute(80, "ChildContent", (RenderFragment)(cell =>
                            {
                                cell.OpenComponent<MudHighlighter>(81);
                                cell.AddAttribute(82, "Text", tableContext.Description);
                                cell.AddAttribute(83, "HighlightedText", _searchString);
                                cell.CloseComponent();
                            }));
                            row.CloseComponent();

                            row.OpenComponent<MudTd>(85);
                            row.AddAttribute(86, "DataLabel", "Snapshots");
                            row.AddAttribute(87, "HideSmall", true);
                            // Shows how many snapshot entries the item's Snapshots collection
                            // holds.
                            row.AddAttribute(88, "ChildContent", (RenderFragment)(cell => cell.AddContent(89, tableContext.Snapshots.Count())));
                            row.CloseComponent();
                        }));

                        // Called for every template row. The body only renders for the selected
                        // template, and only while no snapshot is chosen, so exactly one row can
                        // be open at a time.
                        item.AddAttribute(90, "ChildRowContent", (RenderFragment<TemplateResponseItem>)(context => childRow =>
                        {
                            if (_selectedSnapshotItem is null && _selectedTemplateItem is not null && _selectedTemplateItem.TemplateId == context.TemplateId)
                            {
                                childRow.OpenComponent<MudTr>(91);
                                childRow.AddAttribute(92, "ChildContent", (RenderFragment)(tr =>
                                {
                                    // A plain td element wraps the card so the nested table sits
                                    // in its own cell under the template's row.
                                    tr.OpenElement(93, "td");
                                    tr.AddAttribute(94, "colspan", "5");
                                    tr.OpenComponent<MudCard>(95);
                                    tr.AddAttribute(96, "Elevation", 5);
                                    tr.AddAttribute(97, "ChildContent", (RenderFragment)(card =>
                                    {
                                        card.OpenComponent<MudCardContent>(98);
                                        card.AddAttribute(99, "ChildContent", (RenderFragment)(cardContent =>
                                        {
                                            // Nested snapshot table. It is created each time the
                                            // row opens, so its ServerData loads the snapshots of
                                            // the template just clicked. With no pager, the full
                                            // list scrolls inside a 400px box with a fixed header.
                                            cardContent.OpenComponent<MudTable<SnapshotResponseItem>>(100);
                                            cardContent.AddAttribute(101, "FixedHeader", true);
                                            cardContent.AddAttribute(102, "Height", "400px");
                                            cardContent.AddAttribute(103, "Hover", true);
                                            cardContent.AddAttribute(104, "Dense", true);
                                            cardContent.AddAttribute(105, "Bordered", true);
                                            cardContent.AddAttribute(106, "Striped", true);
                                            // The explicit Func type picks the snapshot overload
                                            // of RowClass.
                                            cardContent.AddAttribute(107, "RowClassFunc", new Func<SnapshotResponseItem, int, string>(RowClass));
                                            cardContent.AddAttribute(108, "OnRowClick", EventCallback.Factory.Create<TableRowClickEventArgs<SnapshotResponseItem>>(this, OnSnapshotClicked));
                                            cardContent.AddAttribute(109, "ServerData", new Func<TableState, CancellationToken, Task<TableData<SnapshotResponseItem>>>(LoadSnapshotsAsync));

                                            cardContent.AddAttribute(110, "HeaderContent", (RenderFragment)(snapshotHeader =>
                                            {
                                                snapshotHeader.OpenComponent<MudTh>(111);
                                                snapshotHeader.AddAttribute(112, "ChildContent", (RenderFragment)(cell =>
                                                {
                                                    cell.OpenComponent<MudTableSortLabel<SnapshotResponseItem>>(113);
                                                    // The nested table first asks for snapshots in
                                                    // descending Version order.
                                                    cell.AddAttribute(114, "InitialDirection", SortDirection.Descending);
                                                    cell.AddAttribute(115, "SortLabel", "Version");
                                                    cell.AddAttribute(116, "ChildContent", (RenderFragment)(label => label.AddContent(117, _localizer["Version"].Value)));
                                                    cell.CloseComponent();
                                                }));
                                                snapshotHeader.CloseComponent();

                                                snapshotHeader.OpenComponent<MudTh>(119);
                                                snapshotHeader.AddAttribute(120, "ChildContent", (RenderFragment)(cell =>
                                                {
                                                    cell.OpenComponent<MudTableSortLabel<SnapshotResponseItem>>(121);
                                                    cell.AddAttribute(122, "SortLabel", "VersionTitle");
                                                    cell.AddAttribute(123, "ChildContent", (RenderFragment)(label => label.AddContent(124, _localizer["Title"].Value)));
                                                    cell.CloseComponent();
                                                }));
                                                snapshotHeader.CloseComponent();
                                            }));

                                            // Row template for snapshots: snapshotContext is the
                                            // snapshot item being rendered for that row.
                                            cardContent.AddAttribute(125, "RowTemplate", (RenderFragment<SnapshotResponseItem>)(snapshotContext => snapshotRow =>
                                            {
                                                snapshotRow.OpenComponent<MudTd>(126);
                                                snapshotRow.AddAttribute(127, "DataLabel", "Version");
                                                snapshotRow.AddAttribute(128, "ChildContent", (RenderFragment)(cell => cell.AddContent(129, snapshotContext.Version)));
                                                snapshotRow.CloseComponent();

                                                snapshotRow.OpenComponent<MudTd>(131);
                                                snapshotRow.AddAttribute(132, "DataLabel", "VersionTitle");
                                                snapshotRow.AddAttribute(133, "HideSmall", true);
                                                snapshotRow.AddAttribute(134, "ChildContent", (RenderFragment)(cell => cell.AddContent(135, snapshotContext.Title)));
                                                snapshotRow.CloseComponent();
                                            }));

                                            cardContent.CloseComponent();
                                        }));
                                        card.CloseComponent();
                                    }));
                                    tr.CloseComponent();
                                    tr.CloseElement();
                                }));
                                childRow.CloseComponent();
                            }
                        }));

                        // Pager for the outer table only; it works from the TotalItems that
                        // LoadTemplatesAsync returns.
                        item.AddAttribute(136, "PagerContent", (RenderFragment)(pager =>
                        {
                            pager.OpenComponent<TablePager>(137);
                            pager.CloseComponent();
                        }));

                        // The captured reference is stored in _table on render, which is what lets
                        // OnSearch trigger ReloadServerData.
                        item.AddComponentReferenceCapture(138, value => _table = (MudTable<TemplateResponseItem>)value);
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    // Summary of the chosen snapshot. It appears only after a snapshot click,
                    // which at the same time closes the nested table.
                    if (_selectedSnapshotItem is not null)
                    {
                        grid.OpenComponent<MudItem>(139);
                        grid.AddAttribute(140, "xs", 12);
                        grid.AddAttribute(141, "ChildContent", (RenderFragment)(selectedItem =>
                        {
                            selectedItem.OpenComponent<MudText>(142);
                            selectedItem.AddAttribute(143, "Typo", Typo.subtitle1);
                            selectedItem.AddAttribute(144, "ChildContent", (RenderFragment)(text => text.AddContent(145, _localizer["Selected snapshot"].Value)));
                            selectedItem.CloseComponent();
                        }));
                        grid.CloseComponent();

                        grid.OpenComponent<MudItem>(147);
                        grid.AddAttribute(148, "xs", 12);
                        grid.AddAttribute(149, "md", 8);
                        grid.AddAttribute(150, "ChildContent", (RenderFragment)(selectedItem =>
                        {
                            selectedItem.OpenComponent<MudTextField<Guid?>>(151);
                            // Shows the TemplateId held by the chosen snapshot itself, since the
                            // template selection has already been cleared at this point.
                            selectedItem.AddAttribute(152, "Value", _selectedSnapshotItem?.TemplateId);
                            selectedItem.AddAttribute(153, "ReadOnly", true);
                            selectedItem.AddAttribute(154, "Label", _localizer["TemplateId"].Value);
                            selectedItem.CloseComponent();
                        }));
                        grid.CloseComponent();

                        grid.OpenComponent<MudItem>(156);
                        grid.AddAttribute(157, "xs", 12);
                        grid.AddAttribute(158, "md", 4);
                        grid.AddAttribute(159, "ChildContent", (RenderFragment)(selectedItem =>
                        {
                            selectedItem.OpenComponent<MudTextField<int?>>(160);
                            selectedItem.AddAttribute(161, "Value", _selectedSnapshotItem?.Version);
                            selectedItem.AddAttribute(162, "ReadOnly", true);
                            selectedItem.AddAttribute(163, "Label", _localizer["Version"].Value);
                            selectedItem.CloseComponent();
                        }));
                        grid.CloseComponent();

                        grid.OpenComponent<MudItem>(165);
                        grid.AddAttribute(166, "xs", 12);
                        grid.AddAttribute(167, "ChildContent", (RenderFragment)(selectedItem =>
                        {
                            selectedItem.OpenComponent<MudTextField<string>>(168);
                            selectedItem.AddAttribute(169, "Value", _selectedSnapshotItem?.Title);
                            selectedItem.AddAttribute(170, "ReadOnly", true);
                            selectedItem.AddAttribute(171, "Label", _localizer["Title"].Value);
                            selectedItem.CloseComponent();
                        }));
                        grid.CloseComponent();
                    }
                }));
                content.CloseComponent();
            }));

            // Action buttons: Cancel always closes the dialog as cancelled, and Select returns the
            // snapshot.
            builder.AddAttribute(172, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(173);
                actions.AddAttribute(174, "DropShadow", false);
                actions.AddAttribute(175, "Variant", Variant.Filled);
                actions.AddAttribute(176, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(177, "ChildContent", (RenderFragment)(button => button.AddContent(178, _localizer["Cancel"].Value)));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(180);
                actions.AddAttribute(181, "DropShadow", false);
                actions.AddAttribute(182, "Variant", Variant.Filled);
                // Select is re-evaluated on every render, so it becomes enabled in the render that
                // follows a snapshot click.
                actions.AddAttribute(183, "Disabled", !IsValid);
                actions.AddAttribute(184, "Color", Color.Success);
                actions.AddAttribute(185, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                actions.AddAttribute(186, "ChildContent", (RenderFragment)(button => button.AddContent(187, _localizer["Select"].Value)));
                actions.CloseComponent();
            }));

            builder.CloseComponent();
        }
    }
}
