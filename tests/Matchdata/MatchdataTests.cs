/*
 * Drives the match-data pages and pickers in bunit, signed in as the administrator, and also sends
 * the match queries straight through the mediator. All of it runs against one in-process backend
 * that every test in the class shares through the class fixture. Page tests render a component and
 * wait for the seeded rows to appear. Then they sort, search or click, and assert on table
 * columns, chip classes or the final NavigationManager URI. Picker tests open a dialog through
 * IDialogService on the renderer's dispatcher and await the task it returns. The query tests check
 * paging, sorting, searching and failure results.
 */
using AngleSharp.Dom;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Matchdata.Queries;
using Welvevex.Matchreporting.Application.Features.Models;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Client.Extensions;
using Welvevex.Matchreporting.Client.Pages.Administration.Matchdata;
using Welvevex.Matchreporting.Client.Shared.Matches;
using Welvevex.Matchreporting.Core.Enums;
using Welvevex.Matchreporting.Tests.Helpers;

namespace Welvevex.Matchreporting.Tests.Matchdata;

public class MatchdataTests : IClassFixture<StandInFactory>
{
    /// <summary>
    /// Upper bound for each WaitForAssertion and WaitAsync here; the data arrives through HTTP
    /// calls to the backend, so the first render is usually still empty.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
    private readonly StandInFactory _factory;

    public MatchdataTests(StandInFactory factory) => _factory = factory;

    /// <summary>Signed in as the administrator, with the popover host MudTable's pager needs.</summary>
    private BunitContext AdminContext()
    {
        // The "admin" sub is looked up with SignIn.FindUser. PageContext then authorizes the
        // context with that user's name, roles, sub and name claims, and the user policy.
        BunitContext context = _factory.PageContext("admin");
        context.Render<MudPopoverProvider>();
        return context;
    }

    /// <summary>
    /// Reads the trimmed text of one cell index from every body row, in document order. A row with
    /// fewer cells than the index makes Children[column] throw.
    /// </summary>
    private static string[] Column(IRenderedComponent<IComponent> cut, int column)
        => cut.FindAll("tbody tr").Select(row => row.Children[column].TextContent.Trim()).ToArray();

    /// <summary>
    /// Matches on exact trimmed text, so "Select" does not match "Selected". It takes the last
    /// match in document order, which is the later-rendered dialog's button when two dialogs are
    /// open. It does not wait, so the element must already be rendered.
    /// </summary>
    private static void Click(IRenderedComponent<IComponent> cut, string selector, string text)
        => cut.FindAll(selector).Last(element => element.TextContent.Trim() == text).Click();

    [Fact]
    public async Task The_tournament_list_sorts_searches_and_opens_a_tournament()
    {
        await using BunitContext context = AdminContext();
        IRenderedComponent<IComponent> cut = context.Render<Tournaments>();

        // First load: sorted by TournamentId, descending; the status chip follows the status.
        cut.WaitForAssertion(() => Assert.Equal(new[] { "RLW-2728", "RLW-2627", "RLW-2526", "OLN-2627" }, Column(cut, 0)), Wait);
        // The first row and the third row have different statuses, so their chips must carry
        // different colour classes.
        Assert.Contains("mud-chip-color-info", cut.FindAll("tbody tr")[0].InnerHtml);
        Assert.Contains("mud-chip-color-error", cut.FindAll("tbody tr")[2].InnerHtml);

        // Sorting by Name puts OLN-2627 before every RLW id, so the order shown differs from the
        // default descending TournamentId order.
        Click(cut, ".mud-table-sort-label", "Name");
        cut.WaitForAssertion(() => Assert.Equal(new[] { "OLN-2627", "RLW-2526", "RLW-2627", "RLW-2728" }, Column(cut, 0)), Wait);

        // The search keeps the ascending Name sort, so the two matching tournaments stay in that
        // order.
        cut.Find("input").Input("2026/27");
        cut.WaitForAssertion(() => Assert.Equal(new[] { "OLN-2627", "RLW-2627" }, Column(cut, 0)), Wait);
        // The matched part of the text is wrapped in a mark element, not only filtered.
        Assert.Contains("<mark>2026/27</mark>", cut.FindAll("tbody tr")[0].InnerHtml);

        // The second remaining row is RLW-2627; its first button navigates to that tournament's
        // match list.
        cut.FindAll("tbody tr")[1].QuerySelector("button")!.Click();
        cut.WaitForAssertion(() => Assert.EndsWith("/Administration/tournaments/RLW-2627/matches", context.Services.GetRequiredService<NavigationManager>().Uri), Wait);
    }

    [Fact]
    public async Task A_tournament_lists_only_its_matches_sorted_by_any_column()
    {
        await using BunitContext context = AdminContext();
        IRenderedComponent<IComponent> cut = context.Render<Matches>(p => p.Add(x => x.TournamentId, "OLN-2627"));

        // Oberliga Nord: 15 matches of teams T7..T12, first by matchday; the canceled one is red.
        cut.WaitForAssertion(() => Assert.Equal(10, cut.FindAll("tbody tr").Count), Wait);
        // Every id starting with "30" shows that only this tournament's matches are listed.
        Assert.All(Column(cut, 0), id => Assert.StartsWith("30", id));
        // Compared as numbers: with int.Parse, matchday "10" must come after "9", which a plain
        // string order would not give.
        Assert.Equal(Column(cut, 1).OrderBy(int.Parse), Column(cut, 1));
        Assert.Contains("mud-chip-color-error", cut.Markup);

        Click(cut, ".mud-table-sort-label", "HomeTeam");
        // The home-team cell may show the abbreviation or the full name, so the regular expression
        // accepts either.
        cut.WaitForAssertion(() => Assert.Matches("EIS|Eintracht Seeholm", cut.FindAll("tbody tr")[0].Children[5].TextContent), Wait);
        // Column 7 is the result. Unplayed matches show "-:-", and at least one played match
        // starts with a digit of its score.
        string[] results = Column(cut, 7);
        Assert.Contains("-:-", results);
        Assert.Contains(results, result => char.IsDigit(result[0]));

        // The last button of the first row opens the match. The URI must end in that match's id:
        // "30" followed by two digits.
        cut.FindAll("tbody tr")[0].QuerySelectorAll("button").Last().Click();
        cut.WaitForAssertion(() => Assert.Matches("/Administration/tournaments/OLN-2627/matches/30\\d\\d$", context.Services.GetRequiredService<NavigationManager>().Uri), Wait);
    }

    [Fact]
    public async Task A_match_shows_its_details_and_personnel_and_copies_a_phone_number()
    {
        await using BunitContext context = AdminContext();
        // MatchId is an int parameter, and the details are fetched by the page itself.
        IRenderedComponent<IComponent> cut = context.Render<Match>(p => p
            .Add(x => x.TournamentId, "RLW-2627").Add(x => x.MatchId, 2013));

        // Waiting for a person's name waits for the personnel load; the details checked after it
        // come from the match itself.
        cut.WaitForAssertion(() => Assert.Contains("Rita Referee", cut.Markup), Wait);
        Assert.Contains("FCH - SVB", cut.Markup);
        Assert.Contains("FC Hafenstadt", cut.Markup);
        Assert.Contains("Hafenstadion", cut.Markup);
        Assert.Contains("FourthOfficial", cut.Markup);
        Assert.NotNull(cut.Find("a[href='mailto:rita.referee@example.org']"));

        // The copy button is looked up next to the tel link, inside the same parent element.
        IElement phone = cut.Find("a[href='tel:+49 170 555 0101']");
        phone.ParentElement!.QuerySelector("button")!.Click();
        // JSInterop runs in Loose mode (set in PageContext), so the clipboard call returns a
        // default value and is recorded. The test therefore checks the recorded identifier and its
        // first argument.
        cut.WaitForAssertion(() => Assert.Contains(context.JSInterop.Invocations, call => call.Identifier == "navigator.clipboard.writeText"
            && (string)call.Arguments[0]! == "+49 170 555 0101"), Wait);
    }

    [Fact]
    public async Task The_match_picker_lists_all_matches_narrows_to_a_picked_tournament_and_returns_a_match()
    {
        await using BunitContext context = AdminContext();
        // Dialogs are only rendered where a MudDialogProvider is rendered, so it is rendered first
        // and serves as the dialog root.
        IRenderedComponent<IComponent> cut = context.Render<MudDialogProvider>();
        IDialogService dialogs = context.Services.GetRequiredService<IDialogService>();
        Task<MatchModel?> picked = null!;
        // The dialog is opened on the renderer's dispatcher. The task it returns completes only
        // when the dialog closes, so it is kept and awaited at the end.
        await cut.InvokeAsync(() => { picked = dialogs.InvokeMatchPickerModal(); });

        // All tournaments, newest first.
        cut.WaitForAssertion(() => Assert.Equal(10, cut.FindAll("tbody tr").Count), Wait);
        Assert.Equal("2030", Column(cut, 0)[0]);

        // This opens a second, tournament-picking dialog on top of the match picker.
        Click(cut, "button", "All tournaments");
        cut.WaitForAssertion(() => Assert.Contains("Select a tournament", cut.Markup), Wait);
        cut.WaitForAssertion(() => Assert.Contains(cut.FindAll("tbody tr"), row => row.TextContent.Contains("OLN-2627")), Wait);
        cut.FindAll("tbody tr").First(row => row.TextContent.Contains("OLN-2627")).Click();
        // Two dialogs are open, so the helper's Last selects the tournament dialog's Select
        // button.
        Click(cut, "button", "Select");

        // Once the tournament is chosen, the match list is narrowed to ids starting with "30".
        cut.WaitForAssertion(() => Assert.All(Column(cut, 0), id => Assert.StartsWith("30", id)), Wait);
        Assert.Contains("Oberliga Nord 2026/27", cut.Markup);
        cut.FindAll("tbody tr")[0].Click();
        Click(cut, "button", "Select");

        // WaitAsync throws a TimeoutException if the dialog never closes, instead of hanging the
        // test.
        MatchModel? match = await picked.WaitAsync(Wait);
        Assert.Equal("OLN-2627", match!.TournamentId);
        Assert.Equal(MatchStatus.Scheduled, match.Status);
    }

    [Fact]
    public async Task The_offset_picker_returns_a_signed_offset_or_null_when_cancelled()
    {
        await using BunitContext context = AdminContext();
        IRenderedComponent<IComponent> cut = context.Render<MudDialogProvider>();
        IDialogService dialogs = context.Services.GetRequiredService<IDialogService>();
        DateTime kickOff = new(2027, 3, 6, 13, 0, 0, DateTimeKind.Utc);

        Task<TimeSpan?> offset = null!;
        // With true, the dialog first shows a future offset, as the next wait checks.
        await cut.InvokeAsync(() => { offset = dialogs.InvokeOffsetPickerModal(kickOff, true); });
        cut.WaitForAssertion(() => Assert.Contains("future offset", cut.Markup), Wait);
        // Unchecking the box flips the direction to the past. The number inputs are days and then
        // hours.
        cut.Find("input[type=checkbox]").Change(false);
        IReadOnlyList<IElement> numbers = cut.FindAll("input:not([type=checkbox])");
        numbers[0].Change("1");
        numbers[1].Change("2");
        cut.WaitForAssertion(() => Assert.Contains("past offset", cut.Markup), Wait);
        // Preview example: one day and two hours back from the kick-off, converted to local time
        // and formatted with the current culture, must appear in the markup.
        Assert.Contains(kickOff.AddDays(-1).AddHours(-2).ToLocalTime().ToString(), cut.Markup);
        Click(cut, "button", "Select");
        // Both parts are negative. One day and two hours in the past is minus 26 hours.
        Assert.Equal(new TimeSpan(-1, -2, 0, 0), await offset.WaitAsync(Wait));

        // No date yet: the preview starts from now, and cancelling gives null.
        Task<TimeSpan?> cancelled = null!;
        // Without a kick-off time, no direction checkbox is offered.
        await cut.InvokeAsync(() => { cancelled = dialogs.InvokeOffsetPickerModal(null); });
        cut.WaitForAssertion(() => Assert.Contains("preview", cut.Markup), Wait);
        Assert.Empty(cut.FindAll("input[type=checkbox]"));
        Click(cut, "button", "Cancel");
        Assert.Null(await cancelled.WaitAsync(Wait));
    }

    [Fact]
    public async Task The_match_panel_starts_open_and_flips_its_header_and_preference_when_toggled()
    {
        await using BunitContext context = AdminContext();
        // The match and its personnel are fetched through the mediator and passed in as
        // parameters, so the component does no loading of its own.
        IResult<GetMatchByIdResponse> match = await _factory.Send("admin", new GetMatchByIdQuery { MatchId = 2013 });
        IRenderedComponent<IComponent> cut = context.Render<ViewMatchComponent>(p => p
            .Add(x => x.Model, match.Data.Match).Add(x => x.Personnel, match.Data.Personnel));

        cut.WaitForAssertion(() => Assert.Contains("Hide match info", cut.Markup), Wait);
        Assert.Contains("Rita Referee", cut.Markup);

        // Collapsing the panel flips the header text and stores the preference through
        // localStorage.setItem. Loose JSInterop records that call.
        cut.Find(".mud-expand-panel-header").Click();
        cut.WaitForAssertion(() => Assert.Contains("Show match info", cut.Markup), Wait);
        Assert.Contains(context.JSInterop.Invocations, call => call.Identifier == "localStorage.setItem");
    }

    [Fact]
    public async Task Paging_is_zero_based_and_nested_labels_sort_with_or_without_the_match_prefix()
    {
        // Page numbers start at zero. All three queries use page size 5, the same tournament and a
        // single OrderBy label.
        GetPagedMatchesQuery Query(int page, string label) => new() { PageNumber = page, PageSize = 5, TournamentId = "RLW-2627", OrderBy = new[] { label } };
        PaginatedResult<GetPagedMatchesResponse> prefixed = await _factory.Send("admin", Query(0, "Match.HomeTeam.NameAbbr Descending"));
        PaginatedResult<GetPagedMatchesResponse> bare = await _factory.Send("admin", Query(0, "HomeTeam.NameAbbr Descending"));
        PaginatedResult<GetPagedMatchesResponse> second = await _factory.Send("admin", Query(1, "Match.MatchId Ascending"));

        Assert.Equal(30, prefixed.TotalCount);
        // The "Match." prefix is optional: both labels must give the same id order.
        Assert.Equal(prefixed.Data.Select(r => r.Match.MatchId), bare.Data.Select(r => r.Match.MatchId));
        string[] abbreviations = prefixed.Data.Select(r => r.Match.HomeTeam.NameAbbr).ToArray();
        // Only five rows are checked, but they must already be in descending abbreviation order.
        Assert.Equal(abbreviations.OrderByDescending(a => a), abbreviations);
        // Zero-based page 1 skips the first five rows, so with MatchId ascending the result is the
        // sixth to tenth ids, 2006 to 2010.
        Assert.Equal(new[] { 2006, 2007, 2008, 2009, 2010 }, second.Data.Select(r => r.Match.MatchId));

        // A label naming a member the rows cannot sort by fails the query. Its single message
        // names the member.
        PaginatedResult<GetPagedMatchesResponse> unknown = await _factory.Send("admin", Query(0, "Match.Referee Ascending"));
        Assert.False(unknown.Succeeded);
        Assert.Contains("Referee", unknown.Messages.Single());
    }

    [Fact]
    public async Task Search_filters_and_a_missing_tournament_means_all_matches()
    {
        // No TournamentId means no tournament filter, so every tournament's matches are counted.
        PaginatedResult<GetPagedMatchesResponse> all = await _factory.Send("admin", new GetPagedMatchesQuery { PageSize = 100 });
        PaginatedResult<GetPagedMatchesResponse> bergheim = await _factory.Send("admin", new GetPagedMatchesQuery { PageSize = 100, SearchString = "svb" });
        PaginatedResult<GetPagedTournamentsResponse> blank = await _factory.Send("admin", new GetPagedTournamentsQuery { PageSize = 10, SearchString = "" });
        PaginatedResult<GetPagedTournamentsResponse> league = await _factory.Send("admin", new GetPagedTournamentsQuery { PageSize = 10, SearchString = "L2" });

        Assert.Equal(54, all.TotalCount);
        Assert.Equal(3, all.Data.Select(r => r.Match.TournamentId).Distinct().Count());
        // The lower-case search still finds the 13 matches in which team T2 plays, at home or
        // away.
        Assert.Equal(13, bergheim.TotalCount);
        Assert.All(bergheim.Data, r => Assert.Contains("T2", new[] { r.Match.HomeTeam.Id, r.Match.AwayTeam.Id }));
        // An empty search string is no filter: all four tournaments.
        Assert.Equal(4, blank.TotalCount);
        Assert.Equal("OLN-2627", league.Data.Single().TournamentId);

        // An unknown match id gives a failed result rather than an empty one.
        IResult<GetMatchByIdResponse> missing = await _factory.Send("admin", new GetMatchByIdQuery { MatchId = 1 });
        Assert.False(missing.Succeeded);
    }
}
