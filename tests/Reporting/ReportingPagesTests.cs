using System.Net;
using System.Text.Json;
using DocumentFormat.OpenXml.Packaging;
using Bunit.TestDoubles;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Models;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Fields;
using Welvevex.Matchreporting.Application.Features.Reporting.Models;
using Welvevex.Matchreporting.Application.Features.Reporting.Models.Answers;
using Welvevex.Matchreporting.Application.Features.Reporting.Queries;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Client.Pages.Reports;
using Welvevex.Matchreporting.Client.Shared.Matches;
using Welvevex.Matchreporting.Core.Enums;
using Welvevex.Matchreporting.Stubs.Server.Store;
using Welvevex.Matchreporting.Tests.Helpers;

namespace Welvevex.Matchreporting.Tests.Reporting;

/// <summary>Dashboard, match page and download center, through the pages and the wire.</summary>
public class ReportingPagesTests : IClassFixture<StandInFactory>
{
    /// <summary>
    /// One timeout for every wait, because the pages load their data from the server before
    /// rendering rows.
    /// </summary>
    private static readonly TimeSpan Slow = TimeSpan.FromSeconds(20);
    private const string DateKey = "dashboardFilter.dateRange";
    private const string LeagueKey = "dashboardFilter.league";

    private readonly StandInFactory _factory;

    public ReportingPagesTests(StandInFactory factory) => _factory = factory;

    /// <summary>
    /// The class fixture shares one store across these tests, so reports from earlier tests stay in
    /// it. Titles get a random suffix to tell them apart.
    /// </summary>
    private StubStore Store => _factory.Services.GetRequiredService<StubStore>();

    /// <summary>A report of the match, listed from 14 days before its due date to those its access reaches.</summary>
    private ReportEntity AddReport(int matchId, string title, DateTime dueDateUtc, params (MatchRole Role, AccessPolicy Access)[] access)
    {
        // With a 14-day publish window, a report due in 1 day is already listed, while one due in
        // 30 days stays hidden for another 16 days.
        ReportEntity report = new()
        {
            ReportId = Guid.NewGuid(),
            Title = $"{title} {Guid.NewGuid().ToString("N")[..6]}",
            MatchId = matchId,
            DueDateUTC = dueDateUtc,
            Options = new ReportOptions { PublishDaysBeforeDueDate = 14 },
            AccessList = access.Select(a => new AccessEntry { Role = a.Role, Access = a.Access }).ToList(),
            CreatedUTC = DateTime.UtcNow
        };
        // All store access in these tests holds Store.Sync, because the server handling the page
        // requests works on the same lists.
        lock (Store.Sync)
        {
            Store.Reports.Add(report);
        }
        return report;
    }

    private static IRenderedComponent<MudTable<GetPagedMatchesResponse>> Table(IRenderedComponent<Dashboard> page)
        => page.FindComponent<MudTable<GetPagedMatchesResponse>>();

    private static void WaitForRows(IRenderedComponent<Dashboard> page, int count)
        => page.WaitForAssertion(() => Assert.Equal(count, page.FindAll("tbody tr.mud-table-row").Count), Slow);

    [Fact]
    public async Task Dashboard_restores_the_saved_range_and_shows_only_the_reports_the_user_may_see()
    {
        await using BunitContext context = _factory.PageContext("home");
        // Set up before SaveQuery and Render so that both the saved range and the page read the
        // same dictionary.
        context.JSInterop.UseLocalStorage();
        // 2013 (FCH - SVB, 2026-11-07 13:00), 2014 and 2015 are the matches of 1 to 10 November.
        ReportEntity visible = AddReport(2013, "Home read", DateTime.UtcNow.AddDays(1), (MatchRole.Home, AccessPolicy.Read));
        // Only the Away role has access, so the "home" user must not get a button for it.
        ReportEntity noAccess = AddReport(2013, "Away only", DateTime.UtcNow.AddDays(1), (MatchRole.Away, AccessPolicy.Write));
        // Due beyond the 14-day window, so it is not published yet despite Write access.
        ReportEntity unpublished = AddReport(2013, "Later", DateTime.UtcNow.AddDays(30), (MatchRole.Home, AccessPolicy.Write));
        await context.Services.GetRequiredService<DashboardFilterPreferenceManager>().SaveQuery(new DateTime(2026, 11, 1), new DateTime(2026, 11, 10));

        IRenderedComponent<Dashboard> page = context.Render<Dashboard>();

        // The default range also holds three matches: wait for the restored range's report icon.
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr.mud-table-row")[0].QuerySelectorAll("button")), Slow);
        WaitForRows(page, 3);
        var rows = page.FindAll("tbody tr.mud-table-row");
        Assert.Single(rows[0].QuerySelectorAll("button"));
        // The second row is 2014, which has no report, so it has no button. Clicking the row
        // itself opens the match page.
        Assert.Empty(rows[1].QuerySelectorAll("button"));
        rows[1].Click();
        // Rows are queried again after the click, because the earlier list may be stale after a
        // re-render.
        page.FindAll("tbody tr.mud-table-row")[0].QuerySelector("button")!.Click();
        var history = context.Services.GetRequiredService<BunitNavigationManager>().History.Select(h => h.Uri).ToList();
        Assert.Contains("/matches/2014", history);
        Assert.Contains($"/reports/{visible.ReportId}", history);
        // Neither the report without access nor the unpublished one may be reachable from the
        // dashboard.
        Assert.DoesNotContain(history, uri => uri.Contains(noAccess.ReportId.ToString()) || uri.Contains(unpublished.ReportId.ToString()));
    }

    [Fact]
    public async Task Dashboard_sends_only_the_active_filter_and_remembers_it_and_the_rows_per_page()
    {
        await using BunitContext context = _factory.PageContext("referee");
        Dictionary<string, string> storage = context.JSInterop.UseLocalStorage();
        IRenderedComponent<Dashboard> page = context.Render<Dashboard>();

        // The default range, saved after the first successful load: today -7 to +21 days.
        page.WaitForAssertion(() => Assert.True(storage.ContainsKey(DateKey), string.Join(",", storage.Keys) + page.Markup), Slow);
        using (JsonDocument saved = JsonDocument.Parse(storage[DateKey]))
        {
            Assert.Equal(DateTime.UtcNow.Date.AddDays(-7), saved.RootElement.GetProperty("Start").GetDateTime());
            Assert.Equal(DateTime.UtcNow.Date.AddDays(21), saved.RootElement.GetProperty("End").GetDateTime());
        }

        // League mode: Oberliga Nord 2026/27, round 5. The date range still set in the disabled
        // picker holds other matches, so it must not be sent.
        await page.InvokeAsync(() => page.FindComponent<MudRadioGroup<bool>>().Instance.ValueChanged.InvokeAsync(false));
        // League and season are string selects and the round is an int? select, three in all.
        page.WaitForAssertion(() => Assert.Equal(3, page.FindComponents<MudSelect<string>>().Count + page.FindComponents<MudSelect<int?>>().Count), Slow);
        // Values are set only once the league select is enabled, otherwise the change could be
        // ignored.
        page.WaitForAssertion(() => Assert.False(page.FindComponents<MudSelect<string>>()[0].Instance.Disabled), Slow);
        await page.InvokeAsync(() => page.FindComponents<MudSelect<string>>()[0].Instance.ValueChanged.InvokeAsync("L2"));
        await page.InvokeAsync(() => page.FindComponents<MudSelect<string>>()[1].Instance.ValueChanged.InvokeAsync("2026/27"));
        await page.InvokeAsync(() => page.FindComponent<MudSelect<int?>>().Instance.ValueChanged.InvokeAsync(5));
        page.FindAll("button").Single(b => b.TextContent.Contains("Apply Filter")).Click();

        // The second column shows the round as two digits.
        page.WaitForAssertion(() => Assert.All(page.FindAll("tbody tr.mud-table-row"), row => Assert.Equal("05", row.QuerySelectorAll("td")[1].TextContent.Trim())), Slow);
        WaitForRows(page, 3);
        // Applying a league filter removes the saved range, so only one mode is restored later.
        page.WaitForAssertion(() => Assert.False(storage.ContainsKey(DateKey)), Slow);
        Assert.Contains("\"L2\"", storage[LeagueKey]);
        // Goes through the renderer's dispatcher because it changes component state.
        await page.InvokeAsync(() => Table(page).Instance.SetRowsPerPage(10));
        page.WaitForAssertion(() => Assert.Equal("10", storage["viewMatches.rowsPerPage"]), Slow);

        // A reload restores league mode and the page size.
        IRenderedComponent<Dashboard> reloaded = context.Render<Dashboard>();
        WaitForRows(reloaded, 3);
        Assert.False(reloaded.FindComponent<MudRadioGroup<bool>>().Instance.Value);
        Assert.Equal("L2", reloaded.FindComponents<MudSelect<string>>()[0].Instance.Value);
        Assert.Equal(10, Table(reloaded).Instance.RowsPerPage);
    }

    [Fact]
    public async Task A_saved_league_wins_over_a_saved_range_until_a_date_filter_is_applied()
    {
        await using BunitContext context = _factory.PageContext("referee");
        Dictionary<string, string> storage = context.JSInterop.UseLocalStorage();
        // Both filters are saved up front. The league must win, shown by a full first page of 25
        // rows and the radio in league mode.
        storage[DateKey] = "{\"Start\":\"2026-09-01T00:00:00\",\"End\":\"2026-09-06T00:00:00\"}";
        storage[LeagueKey] = "{\"LeagueId\":\"L1\",\"Season\":\"2026/27\",\"Round\":null}";

        IRenderedComponent<Dashboard> page = context.Render<Dashboard>();
        WaitForRows(page, 25);
        Assert.False(page.FindComponent<MudRadioGroup<bool>>().Instance.Value);

        // Back to the date mode: the picker holds an empty range; pick 1 to 6 September.
        await page.InvokeAsync(() => page.FindComponent<MudRadioGroup<bool>>().Instance.ValueChanged.InvokeAsync(true));
        // The picker is empty after the switch, so the range is set explicitly before applying.
        await page.InvokeAsync(() => page.FindComponent<MudDateRangePicker>().Instance.DateRangeChanged
            .InvokeAsync(new DateRange(new DateTime(2026, 9, 1), new DateTime(2026, 9, 6))));
        page.FindAll("button").Single(b => b.TextContent.Contains("Apply Filter")).Click();
        WaitForRows(page, 3);
        // Applying the date filter removes the saved league, so the reload comes back in date
        // mode.
        page.WaitForAssertion(() => Assert.False(storage.ContainsKey(LeagueKey)), Slow);

        IRenderedComponent<Dashboard> reloaded = context.Render<Dashboard>();
        WaitForRows(reloaded, 3);
        Assert.True(reloaded.FindComponent<MudRadioGroup<bool>>().Instance.Value);
        Assert.Equal(new DateTime(2026, 9, 6), reloaded.FindComponent<MudDateRangePicker>().Instance.DateRange.End);
    }

    [Fact]
    public async Task After_a_restored_league_the_date_option_with_no_range_loads_all_matches()
    {
        await using BunitContext context = _factory.PageContext("referee");
        Dictionary<string, string> storage = context.JSInterop.UseLocalStorage();
        storage[LeagueKey] = "{\"LeagueId\":\"L2\",\"Season\":\"2026/27\",\"Round\":5}";
        IRenderedComponent<Dashboard> page = context.Render<Dashboard>();
        WaitForRows(page, 3);

        await page.InvokeAsync(() => page.FindComponent<MudRadioGroup<bool>>().Instance.ValueChanged.InvokeAsync(true));
        page.FindAll("button").Single(b => b.TextContent.Contains("Apply Filter")).Click();

        // No dates are sent, so the first page is full.
        WaitForRows(page, 25);
        page.WaitForAssertion(() => Assert.False(storage.ContainsKey(LeagueKey)), Slow);
        // An empty range is stored with null bounds rather than having its key removed.
        Assert.Equal("{\"Start\":null,\"End\":null}", storage[DateKey]);
    }

    [Fact]
    public async Task An_administrator_sees_the_match_and_downloads_three_word_documents()
    {
        await using BunitContext context = _factory.PageContext("admin");
        // Records each saved file by name with its bytes.
        Dictionary<string, byte[]> files = context.JSInterop.UseSaveAsFile();
        // Dialogs render only inside a MudDialogProvider of the same context.
        IRenderedComponent<MudDialogProvider> dialogs = context.Render<MudDialogProvider>();
        // 2007: FC Hafenstadt - VfR Muehlbach.
        ReportEntity home = AddReport(2007, "Home team report", DateTime.UtcNow.AddDays(1), (MatchRole.Home, AccessPolicy.Write));
        TextFieldModel incident = new() { FieldId = Guid.NewGuid(), Label = "Incident" };
        QuestionModel question = new() { QuestionId = Guid.NewGuid(), Text = "What happened?", Fields = { incident } };
        // The form and its answer are attached after AddReport, under the same lock as the
        // server's reads.
        lock (Store.Sync)
        {
            home.Form = new FormModel { Sections = { new SectionModel { SectionId = Guid.NewGuid(), Title = "Incidents", Questions = { question } } } };
            home.AnswersOf(question.QuestionId).Add(new AnswerEntity
            {
                AnswerId = Guid.NewGuid(), Row = new AnswerRowModel(new AnswerModel[] { new TextAnswerModel(incident.FieldId, "Pyrotechnics in block C") })
            });
        }
        ReportEntity away = AddReport(2007, "Away team report", DateTime.UtcNow.AddDays(1), (MatchRole.Away, AccessPolicy.Write));

        IRenderedComponent<Match> page = context.Render<Match>(p => p.Add(m => m.MatchId, 2007));

        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".mud-card.clickable").Count), Slow);
        Assert.Contains("FCH - VFR", page.Markup);
        Assert.Contains("match info", page.Markup);
        // An administrator gets Edit on both cards, although neither access entry names an
        // administrator role.
        Assert.Equal(2, page.FindAll(".mud-card.clickable button").Count(b => b.TextContent == "Edit"));
        // button.me-2 opens the download center. A club user never gets it.
        page.Find("button.me-2").Click();
        foreach (string button in new[] { "Match report", "Hometeam Indictment", "Awayteam Indictment" })
        {
            // Each button is looked up inside the wait, because the dialog renders after the
            // click.
            dialogs.WaitForAssertion(() => dialogs.FindAll("button").Single(b => b.TextContent.Contains(button)).Click(), Slow);
        }

        dialogs.WaitForAssertion(() => Assert.Equal(3, files.Count), Slow);
        // Opens the document read-only from the captured bytes and returns the body text only.
        string Text(string name)
        {
            using WordprocessingDocument document = WordprocessingDocument.Open(new MemoryStream(files[name]), false);
            return document.MainDocumentPart!.Document!.Body!.InnerText;
        }
        string overview = Text("FC Hafenstadt - VfR Muehlbach_Matchreport.docx");
        string homeIndictment = Text("FC Hafenstadt - VfR Muehlbach_Indictment_FCH.docx");
        string awayIndictment = Text("FC Hafenstadt - VfR Muehlbach_Indictment_VFR.docx");
        Assert.All(new[] { overview, homeIndictment, awayIndictment }, text => Assert.Contains("FC Hafenstadt - VfR Muehlbach", text));
        Assert.Contains(home.Title, overview);
        Assert.Contains(away.Title, overview);
        Assert.Contains(home.Title, homeIndictment);
        // A text answer appears as its field label, a colon and the value.
        Assert.Contains("Incident: Pyrotechnics in block C", homeIndictment);
        // Each indictment carries only the reports of its own side.
        Assert.DoesNotContain(away.Title, homeIndictment);
        Assert.Contains(away.Title, awayIndictment);
        Assert.DoesNotContain(home.Title, awayIndictment);
    }

    [Fact]
    public async Task Cancel_while_a_download_runs_cancels_it_and_closes_the_dialog()
    {
        await using BunitContext context = _factory.PageContext("admin");
        // The save never completes, so the download is still running when Cancel is pressed.
        Dictionary<string, byte[]> files = context.JSInterop.UseSaveAsFile(complete: false);
        IRenderedComponent<MudDialogProvider> dialogs = context.Render<MudDialogProvider>();
        AddReport(2008, "Report", DateTime.UtcNow.AddDays(1));
        IRenderedComponent<Match> page = context.Render<Match>(p => p.Add(m => m.MatchId, 2008));
        page.WaitForAssertion(() => page.Find("button.me-2").Click(), Slow);

        dialogs.WaitForAssertion(() => dialogs.FindAll("button").Single(b => b.TextContent.Contains("Match report")).Click(), Slow);
        // The document has arrived and the browser is still saving it.
        Assert.True(SpinWait.SpinUntil(() => files.Count == 1, Slow));
        dialogs.FindAll("button").Single(b => b.TextContent == "Cancel").Click();

        dialogs.WaitForAssertion(() => Assert.Empty(dialogs.FindAll(".mud-dialog")), Slow);
        // The one saveAsFile call must have seen its token cancelled, not just had its dialog
        // closed.
        Assert.True(context.JSInterop.Invocations["saveAsFile"].Single().CancellationToken!.Value.IsCancellationRequested);
    }

    [Fact]
    public async Task A_match_that_does_not_exist_shows_no_data_found()
    {
        await using BunitContext context = _factory.PageContext("admin");

        // No match has this id.
        IRenderedComponent<Match> page = context.Render<Match>(p => p.Add(m => m.MatchId, 999999));

        // Without a match there is no match panel, only the generic title and the empty text.
        page.WaitForAssertion(() => Assert.Contains("No data found.", page.Markup), Slow);
        Assert.Empty(page.FindComponents<ViewMatchComponent>());
        Assert.Contains("Matchreports", page.Markup);
    }

    [Fact]
    public async Task A_club_user_sees_only_its_reports_and_no_download_center()
    {
        await using BunitContext context = _factory.PageContext("home");
        // 2016: TSV (T6) against FC Hafenstadt (T1), so the user "home" plays away here.
        ReportEntity edit = AddReport(2016, "Editable", DateTime.UtcNow.AddDays(1), (MatchRole.Away, AccessPolicy.Write));
        ReportEntity view = AddReport(2016, "Readable", DateTime.UtcNow.AddDays(1), (MatchRole.Away, AccessPolicy.Read));
        // Home is the other team here, so this report must not be shown to the "home" user.
        ReportEntity other = AddReport(2016, "Other team", DateTime.UtcNow.AddDays(1), (MatchRole.Home, AccessPolicy.Full));

        IRenderedComponent<Match> page = context.Render<Match>(p => p.Add(m => m.MatchId, 2016));

        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".mud-card.clickable").Count), Slow);
        var cards = page.FindAll(".mud-card.clickable");
        Assert.Equal("Edit", cards.Single(c => c.TextContent.Contains(edit.Title)).QuerySelector("button")!.TextContent);
        Assert.Equal("View", cards.Single(c => c.TextContent.Contains(view.Title)).QuerySelector("button")!.TextContent);
        Assert.DoesNotContain(other.Title, page.Markup);
        Assert.Empty(page.FindAll("button.me-2"));
        // A club user is refused with 403, while a request without a user gets 401.
        Assert.Equal(HttpStatusCode.Forbidden, (await _factory.ClientFor("home").GetAsync("api/documents/matches/2016/matchoverview")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await _factory.ClientFor(null).GetAsync("api/documents/matches/2016/indictment/home")).StatusCode);
    }
}
