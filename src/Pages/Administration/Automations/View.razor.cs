/*
 * Administration page at /administration/automations that lists automations in a server-paged
 * MudBlazor table, built by hand in BuildRenderTree. Whenever the table needs a page, it calls
 * LoadAsync, which turns its paging, its sort state and the current search text into a
 * GetPagedAutomationQuery sent through MediatR. Debounced text from the search field is stored in
 * _searchString and triggers a reload, and that text is highlighted in the description column.
 * Each row's delete button asks for confirmation, sends a DeleteAutomationCommand and reloads on
 * success.
 */
using Welvevex.Matchreporting.Application.Features.Administration.Automations.Commands;
using Welvevex.Matchreporting.Application.Features.Administration.Automations.Queries;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Client.Extensions;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Client.Shared.Common;
using Blazored.LocalStorage;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;

namespace Welvevex.Matchreporting.Client.Pages.Administration.Automations
{
    [Route("/administration/automations")]
    public class View : ComponentBase
    {
        [Inject]
        private IStringLocalizer<View> _localizer { get; set; } = default!;
        [Inject]
        private PageHistoryManager _pageHistory { get; set; } = default!;
        [Inject]
        private IJSRuntime _jsRuntime { get; set; } = default!;
        [Inject]
        private ILocalStorageService _localStorage { get; set; } = default!;
        [Inject]
        private ClientPreferenceManager _clientPreferenceManager { get; set; } = default!;
        [Inject]
        private HttpClient _httpClient { get; set; } = default!;
        [Inject]
        private IDialogService _dialogService { get; set; } = default!;
        [Inject]
        private ISnackbar _snackBar { get; set; } = default!;
        [Inject]
        private IAuthorizationService _authorizationService { get; set; } = default!;
        [Inject]
        private NavigationManager _navigationManager { get; set; } = default!;
        [Inject]
        private IFileStorageManager _fileManager { get; set; } = default!;
        [Inject]
        private IMediator _mediator { get; set; } = default!;
        /// <summary>
        /// Assigned by the reference capture at the end of BuildRenderTree, and Refresh
        /// dereferences it, so a reload only works after the table has rendered once.
        /// </summary>
        private MudTable<AutomationResponseItem> _table = default!;

        /// <summary>
        /// Starts empty, so the first load sends no search filter. It is also handed to
        /// MudHighlighter, so rows highlight whatever was last searched.
        /// </summary>
        private string _searchString = "";

        /// <summary>
        /// The table invokes this through its ServerData parameter, passing its current page, page
        /// size and sort state. The cancellation token is forwarded to MediatR, so a superseded
        /// load can be abandoned.
        /// </summary>
        private async Task<TableData<AutomationResponseItem>> LoadAsync(TableState state, CancellationToken cancellationToken)
        {
            // Sort is sent as one "label direction" string. For example, sorting the Name column
            // ascending gives "Name Ascending". When the direction is None, an empty array is
            // sent, so no ordering is requested.
            var query = new GetPagedAutomationQuery
            {
                PageNumber = state.Page,
                PageSize = state.PageSize,
                OrderBy = state.SortDirection != SortDirection.None ? new[] { $"{state.SortLabel} {state.SortDirection}" } : Array.Empty<string>(),
            };

            // Whitespace-only text leaves SearchString unset, so typing spaces behaves like an
            // empty search.
            if (!string.IsNullOrWhiteSpace(_searchString))
            {
                query.SearchString = _searchString;
            }

            PaginatedResult<AutomationResponseItem> result = await _mediator.Send(query, cancellationToken);

            // TotalItems comes from the result's total count, not from the number of items
            // returned, so the pager can show every page while only one page is loaded.
            if (result.Succeeded)
            {
                return new TableData<AutomationResponseItem> { TotalItems = result.TotalCount, Items = result.Data };
            }

            // On failure, each message is shown as an error snackbar. An empty TableData is then
            // returned, so the table shows its no-records content instead of throwing.
            foreach (var message in result.Messages)
            {
                _snackBar.Add(message, Severity.Error);
            }
            return new TableData<AutomationResponseItem>();
        }

        /// <summary>
        /// Stores the text before reloading, because LoadAsync reads _searchString rather than
        /// receiving the text as an argument.
        /// </summary>
        private async Task OnSearch(string text)
        {
            _searchString = text;
            await Refresh();
        }

        /// <summary>
        /// Makes the table call LoadAsync again with its current page and sort state.
        /// </summary>
        private async Task Refresh()
        {
            await _table.ReloadServerData();
        }

        /// <summary>
        /// The command is sent only when the confirmation modal returns true. The table reloads
        /// only when PublishResult returns true, so an unsuccessful delete leaves the list as it
        /// was.
        /// </summary>
        private async Task Delete(Guid id)
        {
            if (await _dialogService.InvokeConfirmationModal(_localizer["Delete"], _localizer["Delete Content"]))
            {
                var result = await _mediator.Send(new DeleteAutomationCommand { AutomationId = id });
                if (_snackBar.PublishResult(result))
                {
                    await Refresh();
                }
            }
        }

        /// <summary>
        /// Each RenderFragment lambda gets its own builder, so sequence numbers only need to stay
        /// fixed for each source position within that builder. This is why the header and row
        /// fragments can use values such as 80 to 91 while the outer table uses 48 to 79.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageToolbar>(0);
            builder.AddAttribute(1, "Title", _localizer["Automations"].Value);
            builder.AddAttribute(2, "Description", _localizer["View"].Value);
            builder.CloseComponent();

            builder.OpenComponent<MudTable<AutomationResponseItem>>(4);
            builder.AddAttribute(5, "Height", "65vh");
            builder.AddAttribute(6, "FixedHeader", true);
            builder.AddAttribute(7, "Hover", true);
            builder.AddAttribute(8, "Elevation", 25);
            builder.AddAttribute(9, "Dense", true);
            builder.AddAttribute(10, "Bordered", true);
            builder.AddAttribute(11, "Striped", true);
            // Supplying ServerData puts the table in server mode, so paging, sorting and the
            // loading indicator are all driven by calls to LoadAsync.
            builder.AddAttribute(12, "ServerData", new Func<TableState, CancellationToken, Task<TableData<AutomationResponseItem>>>(LoadAsync));
            // The toolbar holds a filled button linking to the create page, followed by the search
            // field.
            builder.AddAttribute(13, "ToolBarContent", new RenderFragment(toolbar =>
            {
                toolbar.OpenElement(14, "div");
                toolbar.AddAttribute(15, "class", "justify-center mud-text-align-center");
                toolbar.OpenComponent<MudButton>(16);
                toolbar.AddAttribute(17, "Variant", Variant.Filled);
                toolbar.AddAttribute(18, "Color", Color.Primary);
                toolbar.AddAttribute(19, "StartIcon", Icons.Material.Filled.Add);
                toolbar.AddAttribute(20, "IconColor", Color.Surface);
                toolbar.AddAttribute(21, "Href", "/administration/automations/create");
                toolbar.AddAttribute(22, "ChildContent", new RenderFragment(content =>
                {
                    content.AddContent(23, _localizer["Create"].Value);
                }));
                toolbar.CloseComponent();
                toolbar.CloseElement();

                toolbar.OpenComponent<MudTextField<string>>(25);
                // Passed as a double literal because the field's DebounceInterval is a double of
                // milliseconds. OnSearch fires once typing pauses for 300 ms, not on every
                // keystroke.
                toolbar.AddAttribute(26, "DebounceInterval", 300d);
                // Creating the callback with this as the receiver makes the page re-render after
                // OnSearch completes.
                toolbar.AddAttribute(27, "OnDebounceIntervalElapsed", EventCallback.Factory.Create<string>(this, OnSearch));
                toolbar.AddAttribute(28, "Placeholder", _localizer["Search for automations"].Value);
                toolbar.AddAttribute(29, "Adornment", Adornment.Start);
                toolbar.AddAttribute(30, "AdornmentIcon", Icons.Material.Filled.Search);
                toolbar.AddAttribute(31, "IconSize", Size.Medium);
                toolbar.AddAttribute(32, "Class", "mt-0 mb-3");
                toolbar.CloseComponent();
            }));
            // Each SortLabel string here ("Name", "Description") is the text LoadAsync puts in
            // front of the direction in OrderBy. The Actions header has no sort label.
            builder.AddAttribute(33, "HeaderContent", new RenderFragment(header =>
            {
                header.OpenComponent<MudTh>(34);
                header.AddAttribute(35, "ChildContent", new RenderFragment(cell =>
                {
                    cell.OpenComponent<MudTableSortLabel<AutomationResponseItem>>(36);
                    // With Ascending as the initial direction, the first load already requests
                    // "Name Ascending" instead of no ordering.
                    cell.AddAttribute(37, "InitialDirection", SortDirection.Ascending);
                    cell.AddAttribute(38, "SortLabel", "Name");
                    cell.AddAttribute(39, "ChildContent", new RenderFragment(label =>
                    {
                        label.AddContent(40, _localizer["Name"].Value);
                    }));
                    cell.CloseComponent();
                }));
                header.CloseComponent();

                header.OpenComponent<MudTh>(42);
                header.AddAttribute(43, "ChildContent", new RenderFragment(cell =>
                {
                    cell.OpenComponent<MudTableSortLabel<AutomationResponseItem>>(44);
                    cell.AddAttribute(45, "SortLabel", "Description");
                    cell.AddAttribute(46, "ChildContent", new RenderFragment(label =>
                    {
                        label.AddContent(47, _localizer["Description"].Value);
                    }));
                    cell.CloseComponent();
                }));
                header.CloseComponent();

                header.OpenComponent<MudTh>(80);
                header.AddAttribute(81, "ChildContent", new RenderFragment(cell => cell.AddContent(82, _localizer["Actions"].Value)));
                header.CloseComponent();
            }));
            // Renders one row per automation returned by LoadAsync. The context parameter is that
            // row's item.
            builder.AddAttribute(48, "RowTemplate", new RenderFragment<AutomationResponseItem>(context => row =>
            {
                row.OpenComponent<MudTd>(49);
                row.AddAttribute(50, "DataLabel", "Name");
                row.AddAttribute(51, "ChildContent", new RenderFragment(cell =>
                {
                    cell.OpenComponent<MudButton>(52);
                    cell.AddAttribute(53, "Size", Size.Small);
                    cell.AddAttribute(54, "Variant", Variant.Text);
                    cell.AddAttribute(55, "StartIcon", Icons.Material.Filled.Launch);
                    cell.AddAttribute(56, "Color", Color.Primary);
                    // The name is a link to the detail page for this automation's id.
                    cell.AddAttribute(57, "Href", $"/administration/automations/{context.AutomationId}");
                    cell.AddAttribute(58, "ChildContent", new RenderFragment(content =>
                    {
                        content.AddContent(59, context.Name);
                    }));
                    cell.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<MudTd>(61);
                row.AddAttribute(62, "DataLabel", "Description");
                row.AddAttribute(63, "HideSmall", true);
                row.AddAttribute(64, "ChildContent", new RenderFragment(cell =>
                {
                    cell.OpenComponent<MudHighlighter>(65);
                    cell.AddAttribute(66, "Text", context.Description);
                    // Reads _searchString at render time, so the highlight follows the most recent
                    // search.
                    cell.AddAttribute(67, "HighlightedText", _searchString);
                    cell.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<MudTd>(83);
                row.AddAttribute(84, "DataLabel", "Actions");
                row.AddAttribute(85, "ChildContent", new RenderFragment(cell =>
                {
                    // Asks first; the list reloads after the automation is deleted.
                    cell.OpenComponent<MudIconButton>(86);
                    cell.AddAttribute(87, "Size", Size.Small);
                    cell.AddAttribute(88, "Icon", Icons.Material.Filled.Delete);
                    cell.AddAttribute(89, "Color", Color.Error);
                    cell.AddAttribute(90, "Class", "delete-automation");
                    // The lambda captures this row's item, so each button deletes only its own
                    // automation. The component is the receiver, so it re-renders after Delete
                    // finishes.
                    cell.AddAttribute(91, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Delete(context.AutomationId)));
                    cell.CloseComponent();
                }));
                row.CloseComponent();
            }));
            // Shown whenever LoadAsync returns no items, including after a failed query.
            builder.AddAttribute(68, "NoRecordsContent", new RenderFragment(noRecords =>
            {
                noRecords.OpenComponent<MudText>(69);
                noRecords.AddAttribute(70, "ChildContent", new RenderFragment(content =>
                {
                    content.AddContent(71, _localizer["No automations were found."].Value);
                }));
                noRecords.CloseComponent();
            }));
            // Shown while a LoadAsync call is in progress.
            builder.AddAttribute(72, "LoadingContent", new RenderFragment(loading =>
            {
                loading.OpenComponent<MudProgressCircular>(73);
                loading.AddAttribute(74, "Color", Color.Primary);
                loading.AddAttribute(75, "Size", Size.Large);
                loading.AddAttribute(76, "Indeterminate", true);
                loading.CloseComponent();
            }));
            builder.AddAttribute(77, "PagerContent", new RenderFragment(pager =>
            {
                pager.OpenComponent<TablePager>(78);
                pager.CloseComponent();
            }));
            // Attributes must come directly after OpenComponent, so the reference capture follows
            // them and precedes CloseComponent. It assigns _table when the table is created.
            builder.AddComponentReferenceCapture(79, value => _table = (MudTable<AutomationResponseItem>)value);
            builder.CloseComponent();
        }
    }
}
