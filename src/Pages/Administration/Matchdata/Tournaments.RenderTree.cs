/*
 * Builds the Tournaments page in code: a page toolbar with a localized title and description, then
 * a server-paged MudTable of tournament rows. The table fetches each page through
 * LoadTournamentsAsync. Its search box writes the term through OnTournamentSearch, and each row's
 * Open button calls OnTournamentClicked. The table instance is captured into _tournamentTable at
 * the end of the build, and OnTournamentSearch needs that reference to force a reload.
 * _tournamentSearchString is read both by the query and by the Name and Season highlighters, so
 * one term both filters and marks the rows.
 */
#pragma warning disable 1591

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Matchdata.Queries;
using Welvevex.Matchreporting.Client.Shared.Common;
using Welvevex.Matchreporting.Client.Shared.Tournaments;

namespace Welvevex.Matchreporting.Client.Pages.Administration.Matchdata
{
    public partial class Tournaments : ComponentBase
    {
        /// <summary>
        /// The integer passed with each builder call is a sequence number that Blazor uses to match
        /// frames between renders. Each number is a literal fixed to its place in the source and
        /// must not be computed at runtime (for example from a loop counter). New elements need
        /// numbers that leave the existing ones unchanged.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageToolbar>(0);
            // The casts turn each LocalizedString into its text; when the localizer has no entry
            // for a key, the key itself is shown.
            builder.AddAttribute(1, "Title", (string)_localizer["Tournaments"]);
            builder.AddAttribute(2, "Description", (string)_localizer["View tournaments"]);
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n");

            builder.OpenComponent<MudTable<GetPagedTournamentsResponse>>(4);
            builder.AddAttribute(5, "Hover", true);
            builder.AddAttribute(6, "Elevation", 25);
            builder.AddAttribute(7, "Dense", true);
            builder.AddAttribute(8, "Bordered", true);
            builder.AddAttribute(9, "Striped", true);
            // ServerData makes the table page on the server: instead of paging an in-memory Items
            // list, the table calls LoadTournamentsAsync with the current page, page size and
            // sort, so only the current page is held.
            builder.AddAttribute(10, "ServerData",
                new Func<TableState, CancellationToken, Task<TableData<GetPagedTournamentsResponse>>>(LoadTournamentsAsync));

            builder.AddAttribute(11, "ToolBarContent", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<MudTextField<string>>(12);
                // The interval is in milliseconds as a double. OnDebounceIntervalElapsed fires
                // once typing has paused for 300 ms, so typing "cup" quickly sends one search
                // instead of three.
                toolbar.AddAttribute(13, "DebounceInterval", 300d);
                toolbar.AddAttribute(14, "OnDebounceIntervalElapsed",
                    EventCallback.Factory.Create<string>(this, OnTournamentSearch));
                toolbar.AddAttribute(15, "Placeholder", (string)_localizer["Search for Tournaments"]);
                toolbar.AddAttribute(16, "Adornment", Adornment.Start);
                toolbar.AddAttribute(17, "AdornmentIcon", Icons.Material.Filled.Search);
                toolbar.AddAttribute(18, "IconSize", Size.Medium);
                toolbar.AddAttribute(19, "Class", "mt-0 mb-3");
                toolbar.CloseComponent();
            }));

            builder.AddAttribute(20, "HeaderContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudTh>(21);
                header.AddAttribute(22, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<MudTableSortLabel<GetPagedTournamentsResponse>>(23);
                    // Only this column sets InitialDirection, so the table starts sorted by
                    // TournamentId descending and the first ServerData call already carries that
                    // sort.
                    cell.AddAttribute(24, "InitialDirection", SortDirection.Descending);
                    // When this header is clicked, the SortLabel string reaches
                    // LoadTournamentsAsync in TableState, where GetOrderBy turns the state into
                    // the query's OrderBy.
                    cell.AddAttribute(25, "SortLabel", "TournamentId");
                    cell.AddAttribute(26, "ChildContent", (RenderFragment)(label =>
                        label.AddContent(27, (string)_localizer["TournamentId"])));
                    cell.CloseComponent();
                }));
                header.CloseComponent();
                header.AddMarkupContent(28, "\r\n        ");

                header.OpenComponent<MudTh>(29);
                header.AddAttribute(30, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<MudTableSortLabel<GetPagedTournamentsResponse>>(31);
                    cell.AddAttribute(32, "SortLabel", "Name");
                    cell.AddAttribute(33, "ChildContent", (RenderFragment)(label =>
                        label.AddContent(34, (string)_localizer["Name"])));
                    cell.CloseComponent();
                }));
                header.CloseComponent();
                header.AddMarkupContent(35, "\r\n        ");

                header.OpenComponent<MudTh>(36);
                header.AddAttribute(37, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<MudTableSortLabel<GetPagedTournamentsResponse>>(38);
                    cell.AddAttribute(39, "SortLabel", "Season");
                    cell.AddAttribute(40, "ChildContent", (RenderFragment)(label =>
                        label.AddContent(41, (string)_localizer["Season"])));
                    cell.CloseComponent();
                }));
                header.CloseComponent();
                header.AddMarkupContent(42, "\r\n        ");

                header.OpenComponent<MudTh>(43);
                header.AddAttribute(44, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<MudTableSortLabel<GetPagedTournamentsResponse>>(45);
                    // The sort key is LeagueId while the header shows the localized "League" text;
                    // the matching cell shows the raw LeagueId value.
                    cell.AddAttribute(46, "SortLabel", "LeagueId");
                    cell.AddAttribute(47, "ChildContent", (RenderFragment)(label =>
                        label.AddContent(48, (string)_localizer["League"])));
                    cell.CloseComponent();
                }));
                header.CloseComponent();
                header.AddMarkupContent(49, "\r\n        ");

                header.OpenComponent<MudTh>(50);
                header.AddAttribute(51, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<MudTableSortLabel<GetPagedTournamentsResponse>>(52);
                    cell.AddAttribute(53, "SortLabel", "Status");
                    cell.AddAttribute(54, "ChildContent", (RenderFragment)(label =>
                        label.AddContent(55, (string)_localizer["Status"])));
                    cell.CloseComponent();
                }));
                header.CloseComponent();
                header.AddMarkupContent(56, "\r\n        ");

                // The empty header sits over the Open button column, so the header has six cells
                // like each row.
                header.OpenComponent<MudTh>(57);
                header.CloseComponent();
            }));

            // RowTemplate runs once for each item on the current page. Its context is that row's
            // GetPagedTournamentsResponse, which the cell fragments and the button lambda below
            // capture.
            builder.AddAttribute(58, "RowTemplate", (RenderFragment<GetPagedTournamentsResponse>)(context => row =>
            {
                row.OpenComponent<MudTd>(59);
                // DataLabel is the caption MudTable shows beside the value when it stacks cells on
                // narrow screens.
                row.AddAttribute(60, "DataLabel", "TournamentId");
                row.AddAttribute(61, "class", "cursor");
                row.AddAttribute(62, "ChildContent", (RenderFragment)(cell =>
                    cell.AddContent(63, context.TournamentId)));
                row.CloseComponent();
                row.AddMarkupContent(64, "\r\n        ");

                row.OpenComponent<MudTd>(65);
                row.AddAttribute(66, "DataLabel", "Name");
                row.AddAttribute(67, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<MudHighlighter>(68);
                    // MudHighlighter marks occurrences of the current search term inside Name.
                    // With an empty _tournamentSearchString nothing is marked.
                    cell.AddAttribute(69, "Text", context.Name);
                    cell.AddAttribute(70, "HighlightedText", _tournamentSearchString);
                    cell.CloseComponent();
                }));
                row.CloseComponent();
                row.AddMarkupContent(71, "\r\n        ");

                row.OpenComponent<MudTd>(72);
                row.AddAttribute(73, "DataLabel", "Season");
                row.AddAttribute(74, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<MudHighlighter>(75);
                    // Season gets the same highlighting as Name, driven by the same search term.
                    cell.AddAttribute(76, "Text", context.Season);
                    cell.AddAttribute(77, "HighlightedText", _tournamentSearchString);
                    cell.CloseComponent();
                }));
                row.CloseComponent();
                row.AddMarkupContent(78, "\r\n        ");

                row.OpenComponent<MudTd>(79);
                row.AddAttribute(80, "DataLabel", "League");
                row.AddAttribute(81, "ChildContent", (RenderFragment)(cell =>
                    cell.AddContent(82, context.LeagueId)));
                row.CloseComponent();
                row.AddMarkupContent(83, "\r\n        ");

                row.OpenComponent<MudTd>(84);
                row.AddAttribute(85, "DataLabel", "Status");
                row.AddAttribute(86, "ChildContent", (RenderFragment)(cell =>
                {
                    // Rendering of the row's Status value is handed to TournamentStatusComponent.
                    cell.OpenComponent<TournamentStatusComponent>(87);
                    cell.AddAttribute(88, "Status", context.Status);
                    cell.CloseComponent();
                }));
                row.CloseComponent();
                row.AddMarkupContent(89, "        \r\n        ");

                row.OpenComponent<MudTd>(90);
                row.AddAttribute(91, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<MudButton>(92);
                    cell.AddAttribute(93, "Variant", Variant.Filled);
                    cell.AddAttribute(94, "Color", Color.Primary);
                    cell.AddAttribute(95, "Size", Size.Small);
                    // The lambda captures this row's context, so each button navigates with its
                    // own TournamentId. The factory binds the callback to this component so it
                    // re-renders after the click.
                    cell.AddAttribute(96, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTournamentClicked(context.TournamentId)));
                    cell.AddAttribute(97, "ChildContent", (RenderFragment)(label =>
                        label.AddContent(98, (string)_localizer["Open"])));
                    cell.CloseComponent();
                }));
                row.CloseComponent();
            }));

            // Shown when a loaded page has no items. This includes the empty TableData that
            // LoadTournamentsAsync returns when the response is not accepted.
            builder.AddAttribute(99, "NoRecordsContent", (RenderFragment)(noRecords =>
            {
                noRecords.OpenComponent<MudText>(100);
                noRecords.AddAttribute(101, "ChildContent", (RenderFragment)(text =>
                    text.AddContent(102, (string)_localizer["No tournaments were found."])));
                noRecords.CloseComponent();
            }));

            // Shown while a ServerData call is in progress.
            builder.AddAttribute(103, "LoadingContent", (RenderFragment)(loading =>
            {
                loading.OpenComponent<MudProgressCircular>(104);
                loading.AddAttribute(105, "Color", Color.Primary);
                loading.AddAttribute(106, "Size", Size.Large);
                loading.AddAttribute(107, "Indeterminate", true);
                loading.CloseComponent();
            }));

            // TotalItems, returned by LoadTournamentsAsync, is what the table uses to work out the
            // page count for this pager slot.
            builder.AddAttribute(108, "PagerContent", (RenderFragment)(pager =>
            {
                pager.OpenComponent<TablePager>(109);
                pager.CloseComponent();
            }));

            // Stores the rendered MudTable in _tournamentTable. OnTournamentSearch dereferences it
            // with the null-forgiving operator. That holds because the search box lives inside
            // this table and cannot raise events before the table has rendered and this capture
            // has run.
            builder.AddComponentReferenceCapture(110, value =>
                _tournamentTable = (MudTable<GetPagedTournamentsResponse>)value);
            builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
