/*
 * Exercises report administration in two ways: commands sent as named users through the factory,
 * and pages rendered with bUnit whose MudBlazor dialogs are driven by clicks and value changes.
 * The class fixture shares one stub store across the tests, so titles are made unique and results
 * are read back from the store under its Sync lock. SnapshotAsync creates a template and its first
 * snapshot, and ReportAsync turns that snapshot into a report on the fixed match. UI helpers retry
 * their lookups for up to Slow, because pages and dialogs render asynchronously. Later assertions
 * read changes straight off the entity ReportAsync returned.
 */
using FluentValidation;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Commands;
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Models;
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Queries;
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Validators;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Commands;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Client.Shared.Administration.Reports;
using Welvevex.Matchreporting.Core.Enums;
using Welvevex.Matchreporting.Stubs.Server.Store;
using Welvevex.Matchreporting.Tests.Helpers;
using Welvevex.Matchreporting.Tests.Templates;
using ReportCreate = Welvevex.Matchreporting.Client.Pages.Administration.Reports.Create;
using ReportDetails = Welvevex.Matchreporting.Client.Pages.Administration.Reports.Details;
using ReportList = Welvevex.Matchreporting.Client.Pages.Administration.Reports.View;

namespace Welvevex.Matchreporting.Tests.Reports;

public class ReportAdministrationTests : IClassFixture<StandInFactory>
{
    /// <summary>
    /// Upper bound for each WaitForAssertion retry loop.
    /// </summary>
    private static readonly TimeSpan Slow = TimeSpan.FromSeconds(20);
    /// <summary>2026-11-07 13:00 UTC: T1 (user home) against T2 (user away), refereed by P1 (user referee).</summary>
    private const int MatchId = 2013;

    private readonly StandInFactory _factory;

    public ReportAdministrationTests(StandInFactory factory) => _factory = factory;

    /// <summary>
    /// Resolved on each use from the shared factory, so every test sees the same store.
    /// </summary>
    private StubStore Store => _factory.Services.GetRequiredService<StubStore>();

    /// <summary>
    /// Appends the first six hex digits of a new Guid, for example "Template 3f9a1c". This keeps
    /// searches by title down to one result in a store shared by the class.
    /// </summary>
    private static string Unique(string title) => $"{title} {Guid.NewGuid().ToString("N")[..6]}";

    /// <summary>A template with one snapshot; the snapshot's title is the template's plus " v1".</summary>
    private async Task<(Guid TemplateId, string Title)> SnapshotAsync()
    {
        string title = Unique("Template");
        // TemplateSamples.Rich supplies the template content; its snapshot is what reports below
        // are built from.
        Guid templateId = await _factory.CreateAsync(TemplateSamples.Rich(title));
        // Sent as "admin"; the returned tuple pairs this template with the title given here.
        await _factory.Send("admin", new MakeSnapshotCommand { TemplateId = templateId, Title = title + " v1" });
        return (templateId, title + " v1");
    }

    private async Task<ReportEntity> ReportAsync(Action<CreateReportFromSnapshotCommand>? change = null)
    {
        (Guid templateId, string title) = await SnapshotAsync();
        // By default the report uses a fixed due date one day ahead and no offset; tests change
        // this through the callback.
        CreateReportFromSnapshotCommand command = new()
        {
            Title = title, TemplateId = templateId, Version = 1, MatchId = MatchId, FixedDueDateUTC = DateTime.UtcNow.AddDays(1)
        };
        // The change is applied before sending, so tests can switch to an offset or drop the fixed
        // date.
        change?.Invoke(command);
        IResult<Guid> created = await _factory.Send("admin", command);
        // On failure the command's messages become the assertion message.
        Assert.True(created.Succeeded, string.Join(", ", created.Messages));
        lock (Store.Sync)
        {
            // A successful result's Data is the new report ID, so the lookup is expected to find
            // it.
            return Store.FindReport(created.Data)!;
        }
    }

    /// <summary>
    /// Rendered in the same context, so dialogs the pages open show up in this component's markup.
    /// </summary>
    private static IRenderedComponent<MudDialogProvider> Dialogs(BunitContext context) => context.Render<MudDialogProvider>();

    private static void Click(IRenderedComponent<MudDialogProvider> dialogs, string text)
        => dialogs.WaitForAssertion(() => dialogs.FindAll("button").Last(b => b.TextContent.Contains(text)).Click(), Slow);

    /// <summary>Searches in the topmost dialog and clicks the first row with the text.</summary>
    private static void PickRow(IRenderedComponent<MudDialogProvider> dialogs, string search, string rowText)
    {
        // Types the search into the first input of the last, topmost dialog.
        dialogs.WaitForAssertion(() => dialogs.FindAll(".mud-dialog").Last().QuerySelector("input")!.Input(search), Slow);
        dialogs.WaitForAssertion(() => dialogs.FindAll("tbody tr").First(row => row.TextContent.Contains(rowText)).Click(), Slow);
    }

    /// <summary>In the SnapshotPicker: the template by its title, then its snapshot "v1".</summary>
    private static void PickSnapshot(IRenderedComponent<MudDialogProvider> dialogs, string snapshotTitle)
    {
        // Drops the three characters " v1", so "Template 3f9a1c v1" becomes "Template 3f9a1c".
        string templateTitle = snapshotTitle[..^3];
        PickRow(dialogs, templateTitle, templateTitle);
        // The snapshots are a table nested in the template's row: the innermost row is the last.
        dialogs.WaitForAssertion(() => dialogs.FindAll("tbody tr").Last(row => row.TextContent.Contains(snapshotTitle)).Click(), Slow);
        Click(dialogs, "Select");
    }

    [Fact]
    public async Task The_list_searches_reports_and_shows_status_match_and_the_details_link()
    {
        ReportEntity report = await ReportAsync();
        await using BunitContext context = _factory.PageContext("admin");

        IRenderedComponent<ReportList> page = context.Render<ReportList>();
        page.Find("input").Input(report.Title);

        // Single holds because the unique title matches only this report.
        page.WaitForAssertion(() => Assert.Contains(report.Title, Assert.Single(page.FindAll("tbody tr")).TextContent), Slow);
        Assert.NotNull(page.Find($"a[href='/administration/reports/{report.ReportId}']"));
        // A newly created report shows status InProgress.
        Assert.Contains("InProgress", page.Find("tbody tr").TextContent);
        Assert.Contains(Store.FindMatch(MatchId)!.Match.ToDetailedString(), page.Find("tbody tr").TextContent);
    }

    [Fact]
    public async Task A_report_made_on_the_page_from_a_picked_snapshot_match_and_offset_is_stored_due_by_the_offset()
    {
        (Guid templateId, string title) = await SnapshotAsync();
        await using BunitContext context = _factory.PageContext("admin");
        IRenderedComponent<MudDialogProvider> dialogs = Dialogs(context);
        IRenderedComponent<ReportCreate> page = context.Render<ReportCreate>();

        // The first MudField's button opens the snapshot picker.
        page.FindComponents<MudField>()[0].Find("button").Click();
        PickSnapshot(dialogs, title);
        // The match field's button opens the match picker, searched by match ID.
        page.FindComponent<MudTextField<int?>>().Find("button").Click();
        PickRow(dialogs, MatchId.ToString(), MatchId.ToString());
        Click(dialogs, "Select");
        page.WaitForAssertion(() => page.FindComponent<MudTextField<TimeSpan?>>().Find("button").Click(), Slow);
        // The first numeric field of the offset dialog is set to 2, which the due-date assertion
        // below reads as days after the match start.
        dialogs.WaitForAssertion(() => dialogs.FindComponents<MudNumericField<int>>()[0].Find("input").Change("2"), Slow);
        Click(dialogs, "Select");
        // Save stays disabled until snapshot, match and offset are all set.
        page.WaitForAssertion(() => Assert.False(page.Find("button[form='reportForm']").HasAttribute("disabled")), Slow);
        page.Find("form").Submit();

        ReportEntity report = null!;
        page.WaitForAssertion(() =>
        {
            lock (Store.Sync)
            {
                // Single holds because the template was created in this test, so only this report
                // uses it.
                report = Store.Reports.Single(r => r.TemplateId == templateId);
            }
        }, Slow);
        // The picked snapshot's title becomes the report title.
        Assert.Equal((title, MatchId, 1, ReportStatus.InProgress), (report.Title, report.MatchId, report.Version, report.Status));
        // For example, a match starting at 13:00 gives a due date two days later at 13:00.
        Assert.Equal(Store.FindMatch(MatchId)!.Match.DateUTC!.Value.AddDays(2), report.DueDateUTC);
        Assert.Equal(2, report.Form.Sections.Count);
        Assert.Contains("created", context.Services.GetRequiredService<ISnackbar>().ShownSnackbars.Single().Message);
    }

    [Fact]
    public async Task A_fixed_due_date_is_kept_and_the_offset_needs_a_match()
    {
        DateTime due = new(2027, 1, 31, 18, 0, 0, DateTimeKind.Utc);
        ReportEntity report = await ReportAsync(c => c.FixedDueDateUTC = due);
        Assert.Equal(due, report.DueDateUTC);

        // No MatchId but an offset is set, so both match rules fail.
        IResult<Guid> refused = await _factory.Send("admin", new CreateReportFromSnapshotCommand
        {
            Title = "No match", TemplateId = report.TemplateId, Version = 1, SyncDueDateFromMatchWithOffset = TimeSpan.FromDays(1)
        });
        Assert.False(refused.Succeeded);
        // These messages come from rule sets, as the validator test shows, so the send path runs
        // them.
        Assert.Equal(new[] { "Pick a match.", "An offset needs a match." }, refused.Messages);
    }

    [Fact]
    public async Task Without_a_snapshot_the_page_shows_the_message_and_keeps_save_disabled()
    {
        await using BunitContext context = _factory.PageContext("admin");
        IRenderedComponent<ReportCreate> page = context.Render<ReportCreate>();

        // Typing a title triggers validation of the whole form, which surfaces the missing
        // snapshot.
        page.FindComponents<MudTextField<string>>()[0].Find("input").Change("No snapshot");

        page.WaitForAssertion(() => Assert.Contains("Pick a snapshot.", page.Markup), Slow);
        Assert.True(page.Find("button[form='reportForm']").HasAttribute("disabled"));
        // The command path refuses the same command with the same single message.
        IResult<Guid> refused = await _factory.Send("admin", new CreateReportFromSnapshotCommand { Title = "No snapshot", MatchId = MatchId, FixedDueDateUTC = DateTime.UtcNow });
        Assert.Equal(new[] { "Pick a snapshot." }, refused.Messages);
    }

    [Fact]
    public void The_cross_field_rules_run_only_with_the_rule_sets()
    {
        // No match, and both a fixed date and an offset; a zero offset still counts as set.
        CreateReportFromSnapshotCommand command = new() { Title = "T", TemplateId = Guid.NewGuid(), Version = 1, FixedDueDateUTC = DateTime.UtcNow, SyncDueDateFromMatchWithOffset = TimeSpan.Zero };
        CreateReportFromSnapshotCommandValidator validator = new();

        // Default validation skips the rule sets, so this command passes.
        Assert.True(validator.Validate(command).IsValid);
        // With all rule sets included, the three cross-field messages come in this order.
        Assert.Equal(new[] { "Pick a match.", "An offset needs a match.", "Set either an offset or a fixed due date, not both." },
            validator.Validate(command, o => o.IncludeAllRuleSets()).Errors.Select(e => e.ErrorMessage));
    }

    [Fact]
    public async Task The_details_page_shows_the_report_and_the_options_dialog_changes_its_due_date()
    {
        // Offset mode with one day, and no fixed date.
        ReportEntity report = await ReportAsync(c => { c.FixedDueDateUTC = null; c.SyncDueDateFromMatchWithOffset = TimeSpan.FromDays(1); });
        await using BunitContext context = _factory.PageContext("admin");
        IRenderedComponent<MudDialogProvider> dialogs = Dialogs(context);
        IRenderedComponent<ReportDetails> page = context.Render<ReportDetails>(p => p.Add(d => d.ReportId, report.ReportId));
        page.WaitForAssertion(() => Assert.Contains(report.Title, page.Markup), Slow);
        Assert.Contains(Store.FindMatch(MatchId)!.Match.ToDetailedString(), page.Markup);
        Assert.Contains("InProgress", page.Markup);

        page.FindAll("button").First(b => b.TextContent.Contains("Update options")).Click();
        IRenderedComponent<UpdateOptionsModal> modal = dialogs.WaitForComponent<UpdateOptionsModal>(Slow);
        // Fixed and back to offset leaves no due date, which the ticked box revalidates as invalid.
        await modal.InvokeAsync(() => modal.FindComponent<MudSelect<bool>>().Instance.ValueChanged.InvokeAsync(false));
        await modal.InvokeAsync(() => modal.FindComponent<MudSelect<bool>>().Instance.ValueChanged.InvokeAsync(true));
        // Ticking the box is what later sets AutoSubmit on the stored options.
        modal.Find("input[type=checkbox]").Change(true);
        modal.FindComponents<MudTextField<TimeSpan?>>()[0].Find("button").Click();
        dialogs.WaitForAssertion(() => dialogs.FindComponents<MudNumericField<int>>()[0].Find("input").Change("3"), Slow);
        Click(dialogs, "Select");
        // The dialog's three days show as the TimeSpan "3.00:00:00".
        modal.WaitForAssertion(() => Assert.Contains("3.00:00:00", modal.Markup), Slow);
        modal.WaitForAssertion(() => Assert.False(dialogs.FindAll("button").Last(b => b.TextContent.Contains("Confirm")).HasAttribute("disabled")), Slow);
        modal.Find("form").Submit();

        // The new offset of three days is counted from the match start.
        DateTime due = Store.FindMatch(MatchId)!.Match.DateUTC!.Value.AddDays(3);
        // The page shows the due date in local time.
        page.WaitForAssertion(() => Assert.Contains(due.ToLocalTime().ToString("yyyy-MM-dd HH:mm"), page.Find("#duedate").TextContent), Slow);
        Assert.True(page.FindComponent<MudSwitch<bool>>().Instance.Value);
        Assert.True(report.Options.AutoSubmit);
    }

    [Fact]
    public async Task The_data_share_dialog_adds_a_share_the_details_page_lists()
    {
        ReportEntity report = await ReportAsync();
        await using BunitContext context = _factory.PageContext("admin");
        IRenderedComponent<MudDialogProvider> dialogs = Dialogs(context);
        IRenderedComponent<ReportDetails> page = context.Render<ReportDetails>(p => p.Add(d => d.ReportId, report.ReportId));
        page.WaitForAssertion(() => page.FindAll("button").First(b => b.TextContent.Contains("Add data share")).Click(), Slow);

        IRenderedComponent<AddDataShareModal> modal = dialogs.WaitForComponent<AddDataShareModal>(Slow);
        // The adornment button opens the snapshot picker; the report's own snapshot is picked.
        modal.Find(".mud-input-adornment button").Click();
        PickSnapshot(dialogs, report.SnapshotTitle);
        // The source is the first question of the second section, and the target is the first
        // question of the first section.
        var source = report.Form.Sections[1].Questions[0];
        var target = report.Form.Sections[0].Questions[0];
        // The question selects appear only after a snapshot is picked.
        modal.WaitForComponent<MudSelect<Guid>>(Slow);
        await modal.InvokeAsync(() => modal.FindComponent<MudSelect<Guid>>().Instance.ValueChanged.InvokeAsync(source.QuestionId));
        await modal.InvokeAsync(() => modal.FindComponent<MudSelect<Guid?>>().Instance.ValueChanged.InvokeAsync(target.QuestionId));
        modal.Find("form").Submit();

        page.WaitForAssertion(() => Assert.Contains(source.Text, page.FindAll("tbody")[0].TextContent), Slow);
        Assert.Contains(target.Text, page.FindAll("tbody")[0].TextContent);
        Assert.Single(report.DataShares);
    }

    [Fact]
    public async Task The_access_dialogs_add_a_personal_and_a_role_entry_the_details_page_lists()
    {
        ReportEntity report = await ReportAsync();
        await using BunitContext context = _factory.PageContext("admin");
        // Menu items open in popovers, which need this provider to render.
        IRenderedComponent<MudPopoverProvider> popovers = context.Render<MudPopoverProvider>();
        IRenderedComponent<MudDialogProvider> dialogs = Dialogs(context);
        IRenderedComponent<ReportDetails> page = context.Render<ReportDetails>(p => p.Add(d => d.ReportId, report.ReportId));
        void Menu(string item)
        {
            page.WaitForAssertion(() => page.Find(".mud-menu button").Click(), Slow);
            popovers.WaitForAssertion(() => popovers.FindAll(".mud-list-item").First(i => i.TextContent.Contains(item)).Click(), Slow);
        }

        Menu("Add personal access");
        IRenderedComponent<AddPersonalAccessModal> person = dialogs.WaitForComponent<AddPersonalAccessModal>(Slow);
        // Person ID 7; the details table shows it as "P7".
        person.Find("input").Change("7");
        await person.InvokeAsync(() => person.FindComponent<MudSelect<AccessPolicy>>().Instance.ValueChanged.InvokeAsync(AccessPolicy.Write));
        person.Find("form").Submit();
        page.WaitForAssertion(() => Assert.Contains("P7", page.FindAll("tbody").Last().TextContent), Slow);

        Menu("Add role access");
        IRenderedComponent<AddRoleAccessModal> role = dialogs.WaitForComponent<AddRoleAccessModal>(Slow);
        await role.InvokeAsync(() => role.FindComponent<MudSelect<MatchRole>>().Instance.ValueChanged.InvokeAsync(MatchRole.Referee));
        await role.InvokeAsync(() => role.FindComponent<MudSelect<AccessPolicy>>().Instance.ValueChanged.InvokeAsync(AccessPolicy.Full));
        role.Find("form").Submit();

        page.WaitForAssertion(() => Assert.Contains("Referee", page.FindAll("tbody").Last().TextContent), Slow);
        Assert.Contains("Full", page.FindAll("tbody").Last().TextContent);
        // Written as person/role/access, with "-" for a missing part. The exact two entries, in
        // the order added, show that ReportAsync creates a report without access entries.
        Assert.Equal(new[] { "7/-/Write", "-/Referee/Full" }, report.AccessList.Select(a => $"{a.PersonId?.ToString() ?? "-"}/{a.Role?.ToString() ?? "-"}/{a.Access}"));
    }

    [Fact]
    public async Task Reports_are_listed_by_person_and_role_entries_within_the_publish_window()
    {
        // Due in 30 days; with the default publish window the report is not yet open to users.
        ReportEntity report = await ReportAsync(c => c.FixedDueDateUTC = DateTime.UtcNow.AddDays(30));
        await _factory.Send("admin", new GiveAccessToRoleCommand { ReportId = report.ReportId, Role = MatchRole.Home, Access = AccessPolicy.Read });
        // A role entry of None for the referee.
        await _factory.Send("admin", new GiveAccessToRoleCommand { ReportId = report.ReportId, Role = MatchRole.Referee, Access = AccessPolicy.None });
        await _factory.Send("admin", new GiveAccessToPersonCommand { ReportId = report.ReportId, PersonId = 1, Access = AccessPolicy.Read });
        // Queries as each user by the unique title and returns the users who get the report
        // listed.
        async Task<string> Listed()
        {
            List<string> users = new();
            foreach (string sub in new[] { "admin", "home", "away", "referee" })
            {
                PaginatedResult<GetPagedReportsResponse> page = await _factory.Send(sub, new GetPagedReportsQuery { PageSize = 10, SearchString = report.Title });
                if (page.Data.Any()) users.Add(sub);
            }
            return string.Join(",", users);
        }

        // Due in 30 days, published 14 days before: only administrators see it yet.
        Assert.Equal("admin", await Listed());
        // Keeps the due date and widens the window to 31 days, which covers the 30 days left. Home
        // is then listed through its role entry, and referee through the person 1 entry despite
        // its role entry of None; away has no entry.
        await _factory.Send("admin", new SetOptionsCommand { ReportId = report.ReportId, Options = new ReportOptions { PublishDaysBeforeDueDate = 31, FixedDueDateUTC = report.DueDateUTC } });
        Assert.Equal("admin,home,referee", await Listed());
    }

    [Fact]
    public async Task The_highest_fitting_entry_sets_the_permissions()
    {
        ReportEntity report = await ReportAsync();
        await _factory.Send("admin", new GiveAccessToRoleCommand { ReportId = report.ReportId, Role = MatchRole.Referee, Access = AccessPolicy.Write });
        await _factory.Send("admin", new GiveAccessToPersonCommand { ReportId = report.ReportId, PersonId = 1, Access = AccessPolicy.Full });
        await _factory.Send("admin", new GiveAccessToRoleCommand { ReportId = report.ReportId, Role = MatchRole.Away, Access = AccessPolicy.Write });
        string Permissions(string sub)
        {
            // The lock guards the store while ReportAccess reads its entries.
            lock (Store.Sync)
            {
                var p = ReportAccess.Permissions(Store, report, _factory.SignIn.FindUser(sub)!);
                return $"{p.IsAdmin}/{p.CanEdit}/{p.CanReview}";
            }
        }

        Assert.Equal("True/True/True", Permissions("admin"));
        // The referee's role entry gives Write and the person 1 entry gives Full; the higher entry
        // wins, so review is allowed.
        Assert.Equal("False/True/True", Permissions("referee"));
        // Write allows editing but not review.
        Assert.Equal("False/True/False", Permissions("away"));
        // Home has no entry on this report, so every permission is false.
        Assert.Equal("False/False/False", Permissions("home"));
    }
}
