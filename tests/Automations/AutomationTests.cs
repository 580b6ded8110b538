using AngleSharp.Dom;
using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Administration.Automations.Commands;
using Welvevex.Matchreporting.Application.Features.Administration.Automations.Queries;
using Welvevex.Matchreporting.Application.Features.Administration.Automations.Validators;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Commands;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Predicates;
using Welvevex.Matchreporting.Application.Features.Reporting.Commands;
using Welvevex.Matchreporting.Application.Features.Reporting.Models;
using Welvevex.Matchreporting.Application.Features.Reporting.Models.Answers;
using Welvevex.Matchreporting.Application.Features.Reporting.Queries;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Shared.Administration.Automations;
using Welvevex.Matchreporting.Core.Enums;
using Welvevex.Matchreporting.Stubs.Server.Store;
using Welvevex.Matchreporting.Tests.Helpers;
using Welvevex.Matchreporting.Tests.Templates;
using static Welvevex.Matchreporting.Tests.Helpers.DialogSteps;
using AutomationCreate = Welvevex.Matchreporting.Client.Pages.Administration.Automations.Create;
using AutomationDetails = Welvevex.Matchreporting.Client.Pages.Administration.Automations.Details;
using AutomationList = Welvevex.Matchreporting.Client.Pages.Administration.Automations.View;

namespace Welvevex.Matchreporting.Tests.Automations;

/// <summary>
/// xUnit gives every test in this class the same StandInFactory instance. Each test therefore gives
/// what it makes a unique name and selects reports by its own automation id, instead of counting
/// everything the store holds.
/// </summary>
public class AutomationTests : IClassFixture<StandInFactory>
{
    /// <summary>9 matches; OLN-2627 has 15; every match has a date.</summary>
    private const string Tournament = "RLW-2526";

    private readonly StandInFactory _factory;

    public AutomationTests(StandInFactory factory) => _factory = factory;

    /// <summary>
    /// Resolved from the factory's services at each use. The tests use it to read the match data
    /// and the reports the backend holds, without going through query commands.
    /// </summary>
    private StubStore Store => _factory.Services.GetRequiredService<StubStore>();

    /// <summary>
    /// Appends the first six hex digits of a new Guid (the "N" format has no dashes), so "Template"
    /// becomes, for instance, "Template 3f9a1c" and a list search finds only this test's item.
    /// </summary>
    private static string Unique(string title) => $"{title} {Guid.NewGuid().ToString("N")[..6]}";

    /// <summary>A template with its first snapshot, titled as the template plus " v1"; its form has "The pitch" and "The crowd".</summary>
    private async Task<(Guid TemplateId, string Title, FormModel Form)> SnapshotAsync()
    {
        string title = Unique("Template");
        // Later tests take "The pitch" as Sections[0].Questions[0] and "The crowd" as
        // Sections[1].Questions[0] of this form.
        CreateOrEditTemplateCommand template = TemplateSamples.Rich(title);
        Guid templateId = await _factory.CreateAsync(template);
        // As the template's first snapshot this one is version 1. AutomationAsync and the snapshot
        // picker steps rely on that version and on the " v1" title.
        await _factory.Send("admin", new MakeSnapshotCommand { TemplateId = templateId, Title = title + " v1" });
        // Returns the command's own Form object, not a copy read back from the backend, so a test
        // can edit it and send it again to make the next version.
        return (templateId, title, template.Form);
    }

    /// <summary>
    /// tournaments is a params array after an optional delegate, so a caller that links tournaments
    /// passes null for change first. The defaults make a valid automation: version 1, publishing 14
    /// days ahead, and a due date two days after each match.
    /// </summary>
    private async Task<Guid> AutomationAsync(Guid templateId, Action<CreateAutomationCommand>? change = null, params string[] tournaments)
    {
        CreateAutomationCommand command = new()
        {
            Name = Unique("Automation"), Description = "Made by a test", TemplateId = templateId, Version = 1,
            PublishDaysBeforeDueDate = 14, SyncDueDateFromMatchWithOffset = TimeSpan.FromDays(2)
        };
        // Runs before sending, so a test can switch the due-date mode or other options and still
        // get the checks below.
        change?.Invoke(command);
        IResult<Guid> created = await _factory.Send("admin", command);
        // Joins the command's messages into the failure text, so a refused setup shows why it was
        // refused.
        Assert.True(created.Succeeded, string.Join(", ", created.Messages));
        foreach (string tournament in tournaments)
        {
            // Asserts each link at once, so a refused link fails the setup instead of showing up
            // later as a wrong report count.
            Assert.True((await _factory.Send("admin", new AddTournamentCommand { AutomationId = created.Data, TournamentId = tournament })).Succeeded);
        }
        return created.Data;
    }

    /// <summary>
    /// Takes Data without checking Succeeded, so it suits automations the test knows exist.
    /// Deletion checks send the query themselves and assert that it fails.
    /// </summary>
    private async Task<GetAutomationByIdResponse> GetAsync(Guid id)
        => (await _factory.Send("admin", new GetAutomationByIdQuery { AutomationId = id })).Data;

    private List<ReportEntity> ReportsOf(Guid automationId)
    {
        lock (Store.Sync)
        {
            // ToList copies the matching references inside the lock, so later runs cannot change
            // which reports the returned list holds. The entities in it are still the live ones,
            // so their fields, such as Version, show later changes.
            return Store.Reports.Where(r => r.AutomationId == automationId).ToList();
        }
    }

    private IRenderedComponent<AutomationDetails> Details(BunitContext context, Guid id)
    {
        // The page loads the automation asynchronously. Waiting for the description every
        // automation here is made with ("Made by a test") confirms the data has arrived before a
        // test clicks anything.
        IRenderedComponent<AutomationDetails> page = context.Render<AutomationDetails>(p => p.Add(d => d.AutomationId, id));
        page.WaitForAssertion(() => Assert.Contains("Made by a test", page.Markup), Slow);
        return page;
    }

    /// <summary>
    /// Clicks the first button whose text contains the given text, so that text must not also
    /// appear in an earlier button.
    /// </summary>
    private static void Button(IRenderedComponent<AutomationDetails> page, string text)
        => page.FindAll("button").First(b => b.TextContent.Contains(text)).Click();

    /// <summary>
    /// table counts tbody elements in page order. On the details page the tests use 0 for
    /// tournaments, 1 for data shares and 2 for access entries. The first row containing the text
    /// is returned, and First throws when no row matches.
    /// </summary>
    private static IElement Row(IRenderedComponent<AutomationDetails> page, int table, string text)
        => page.FindAll("tbody")[table].QuerySelectorAll("tr").First(r => r.TextContent.Contains(text));

    [Fact]
    public async Task The_list_searches_links_and_deletes_an_automation_after_asking()
    {
        Guid id = await AutomationAsync((await SnapshotAsync()).TemplateId);
        string name = (await GetAsync(id)).Name;
        await using BunitContext context = _factory.PageContext("admin");
        IRenderedComponent<MudDialogProvider> dialogs = context.Render<MudDialogProvider>();
        IRenderedComponent<AutomationList> page = context.Render<AutomationList>();

        // The unique name filters the list down to exactly one row, which Assert.Single checks.
        page.Find("input").Input(name);
        page.WaitForAssertion(() => Assert.Contains(name, Assert.Single(page.FindAll("tbody tr")).TextContent), Slow);
        Assert.NotNull(page.Find($"a[href='/administration/automations/{id}']"));
        Assert.NotNull(page.Find("a[href='/administration/automations/create']"));

        // The delete only asks. The automation is gone after the dialog is confirmed, which is
        // checked on the page and against the backend.
        page.Find(".delete-automation").Click();
        dialogs.Click("Confirm");
        page.WaitForAssertion(() => Assert.Contains("No automations were found.", page.Markup), Slow);
        Assert.False((await _factory.Send("admin", new GetAutomationByIdQuery { AutomationId = id })).Succeeded);
    }

    [Fact]
    public async Task An_automation_made_on_the_page_from_a_picked_snapshot_opens_its_page()
    {
        (Guid templateId, string title, _) = await SnapshotAsync();
        await using BunitContext context = _factory.PageContext("admin");
        IRenderedComponent<MudDialogProvider> dialogs = context.Render<MudDialogProvider>();
        IRenderedComponent<AutomationCreate> page = context.Render<AutomationCreate>();
        // Save starts disabled, since neither a snapshot nor a due date is set yet.
        Assert.True(page.Find("button[form='automationform']").HasAttribute("disabled"));

        // The first MudField holds the snapshot picker. PickSnapshot chooses the template by its
        // title, then its " v1" snapshot.
        page.FindComponents<MudField>()[0].Find("button").Click();
        dialogs.PickSnapshot(title, title + " v1");
        // The offset field's button opens a dialog whose first numeric field is the day count, so
        // "3" gives the three-day offset checked below.
        page.WaitForAssertion(() => page.FindComponent<MudTextField<TimeSpan?>>().Find("button").Click(), Slow);
        dialogs.WaitForAssertion(() => dialogs.FindComponents<MudNumericField<int>>()[0].Find("input").Change("3"), Slow);
        dialogs.Click("Select");
        page.WaitForAssertion(() => Assert.False(page.Find("button[form='automationform']").HasAttribute("disabled")), Slow);
        page.Find("form").Submit();

        NavigationManager navigation = context.Services.GetRequiredService<NavigationManager>();
        // The URI ends in the new automation's id, a 36-character Guid with dashes, which the next
        // line slices off to read the automation back.
        page.WaitForAssertion(() => Assert.Matches("administration/automations/[0-9a-f-]{36}$", navigation.Uri), Slow);
        // The publish days come back as 14 although this test never set them, so 14 is what the
        // create page supplies by default.
        GetAutomationByIdResponse stored = await GetAsync(Guid.Parse(navigation.Uri[^36..]));
        // The blank name took the snapshot's title.
        Assert.Equal((title + " v1", templateId, 1, 14, TimeSpan.FromDays(3), (DateTime?)null),
            (stored.Name, stored.TemplateId, stored.Version, stored.PublishDaysBeforeDueDate, stored.SyncDueDateFromMatchWithOffset, stored.FixedDueDateUTC));
    }

    [Fact]
    public async Task Save_is_enabled_and_the_snapshot_message_gone_when_the_snapshot_is_picked_last()
    {
        string title = (await SnapshotAsync()).Title;
        await using BunitContext context = _factory.PageContext("admin");
        IRenderedComponent<MudDialogProvider> dialogs = context.Render<MudDialogProvider>();
        IRenderedComponent<AutomationCreate> page = context.Render<AutomationCreate>();

        // The offset is set before any snapshot, so the page shows "Pick a snapshot.". Picking one
        // afterwards must both clear that message and enable Save.
        page.FindComponent<MudTextField<TimeSpan?>>().Find("button").Click();
        dialogs.WaitForAssertion(() => dialogs.FindComponents<MudNumericField<int>>()[0].Find("input").Change("3"), Slow);
        dialogs.Click("Select");
        page.WaitForAssertion(() => Assert.Contains("Pick a snapshot.", page.Markup), Slow);
        page.FindComponents<MudField>()[0].Find("button").Click();
        dialogs.PickSnapshot(title, title + " v1");
        page.WaitForAssertion(() => Assert.False(page.Find("button[form='automationform']").HasAttribute("disabled")), Slow);
        Assert.DoesNotContain("Pick a snapshot.", page.Markup);
    }

    [Fact]
    public async Task The_page_changes_name_and_options_and_its_delete_asks_and_goes_back()
    {
        Guid id = await AutomationAsync((await SnapshotAsync()).TemplateId);
        await using BunitContext context = _factory.PageContext("admin");
        NavigationManager navigation = context.Services.GetRequiredService<NavigationManager>();
        context.Services.GetRequiredService<PageHistoryManager>();
        // Visits the list and then the details page, so the delete at the end has an earlier page
        // to go back to. The PageHistoryManager is resolved just before these navigations.
        navigation.NavigateTo("/administration/automations");
        navigation.NavigateTo($"/administration/automations/{id}");
        IRenderedComponent<MudDialogProvider> dialogs = context.Render<MudDialogProvider>();
        IRenderedComponent<AutomationDetails> page = Details(context, id);

        Button(page, "Change description");
        // The first input is the name and the second the description.
        IRenderedComponent<ChangeDescriptionModal> text = dialogs.WaitForComponent<ChangeDescriptionModal>(Slow);
        text.FindAll("input")[0].Change("Renamed");
        text.FindAll("input")[1].Change("Described anew");
        text.Find("form").Submit();
        page.WaitForAssertion(() => Assert.Contains("Described anew", page.Markup), Slow);

        Button(page, "Update options");
        IRenderedComponent<UpdateOptionsModal> options = dialogs.WaitForComponent<UpdateOptionsModal>(Slow);
        DateTime due = new(2027, 3, 1, 0, 0, 0);
        // Sets the select through its ValueChanged callback inside the renderer's dispatcher.
        // false turns off the due date from the match, and the picked fixed date takes its place,
        // as the stored null offset below confirms.
        await options.InvokeAsync(() => options.FindComponent<MudSelect<bool>>().Instance.ValueChanged.InvokeAsync(false));
        await options.InvokeAsync(() => options.FindComponent<MudDatePicker>().Instance.DateChanged.InvokeAsync(due));
        // The only checkbox is automatic submission. It shows up afterwards as the switch on the
        // details page and is stored as AutoSubmit.
        options.Find("input[type=checkbox]").Change(true);
        options.Find("form").Submit();
        page.WaitForAssertion(() =>
        {
            Assert.True(page.FindComponent<MudSwitch<bool>>().Instance.Value);
            // due has an unspecified DateTimeKind, which ToLocalTime treats as UTC, so the page is
            // expected to show the fixed date in local time.
            Assert.Contains(due.ToLocalTime().ToString(), page.Markup);
        }, Slow);
        GetAutomationByIdResponse stored = await GetAsync(id);
        Assert.Equal(("Renamed", "Described anew", (DateTime?)due, (TimeSpan?)null, true),
            (stored.Name, stored.Description, stored.FixedDueDateUTC, stored.SyncDueDateFromMatchWithOffset, stored.AutoSubmit));

        // The delete button has no text, so it is found by a fragment of its icon's SVG path.
        page.FindAll("button").First(b => b.InnerHtml.Contains("M6 19c0 1.1")).Click();
        dialogs.Click("Confirm");
        page.WaitForAssertion(() => Assert.EndsWith("/administration/automations", navigation.Uri), Slow);
        Assert.False((await _factory.Send("admin", new GetAutomationByIdQuery { AutomationId = id })).Succeeded);
    }

    [Fact]
    public async Task A_linked_tournament_is_not_offered_again_and_tournaments_add_and_remove()
    {
        Guid id = await AutomationAsync((await SnapshotAsync()).TemplateId, null, Tournament);
        await using BunitContext context = _factory.PageContext("admin");
        IRenderedComponent<MudDialogProvider> dialogs = context.Render<MudDialogProvider>();
        IRenderedComponent<AutomationDetails> page = Details(context, id);

        Button(page, "Add tournament");
        IRenderedComponent<AddTournamentModal> modal = dialogs.WaitForComponent<AddTournamentModal>(Slow);
        // The modal offers every tournament in the match data except the one already linked. The
        // next assertion shows that leaves three rows.
        Assert.Equal(Store.Tournaments.Count - 1, modal.FindAll("tbody tr").Count);
        Assert.DoesNotContain(Tournament, modal.Find("tbody").TextContent);
        // Newest season first; a header sorts by its column.
        string[] Ids() => modal.FindAll("tbody tr").Select(r => r.Children[0].TextContent).ToArray();
        Assert.Equal(new[] { "RLW-2728", "RLW-2627", "OLN-2627" }, Ids());
        // Clicking the TournamentId header sorts the rows by id in ascending order.
        modal.FindAll(".mud-table-sort-label").First(l => l.TextContent == "TournamentId").Click();
        modal.WaitForAssertion(() => Assert.Equal(new[] { "OLN-2627", "RLW-2627", "RLW-2728" }, Ids()), Slow);
        // Selecting a row fills the fields below the table, and the last of them shows the
        // tournament's league.
        modal.FindAll("tbody tr").First(r => r.TextContent.Contains("OLN-2627")).Click();
        Assert.Contains("Oberliga", modal.FindComponents<MudField>().Last().Markup);
        dialogs.Click("Confirm");
        page.WaitForAssertion(() => Assert.Contains("OLN-2627", page.FindAll("tbody")[0].TextContent), Slow);

        // Each linked tournament's row has a remove button. Removing the tournament linked at
        // setup leaves only OLN-2627.
        Row(page, 0, Tournament).QuerySelector("button")!.Click();
        page.WaitForAssertion(() => Assert.DoesNotContain(Tournament, page.FindAll("tbody")[0].TextContent), Slow);
        Assert.Equal(new[] { "OLN-2627" }, (await GetAsync(id)).Tournaments.Select(t => t.TournamentId));
        // Linking the same tournament a second time is refused with exactly one message.
        IResult<Application.Features.Administration.Automations.Models.TournamentResponseItem> again =
            await _factory.Send("admin", new AddTournamentCommand { AutomationId = id, TournamentId = "OLN-2627" });
        Assert.Equal("The tournament is already linked.", Assert.Single(again.Messages));
    }

    [Fact]
    public async Task Data_shares_and_access_are_added_and_removed_on_the_page()
    {
        (Guid templateId, _, FormModel form) = await SnapshotAsync();
        (_, string sourceTitle, FormModel sourceForm) = await SnapshotAsync();
        // The first snapshot is the automation's own. The second only provides the source question
        // for the data share.
        Guid id = await AutomationAsync(templateId);
        await using BunitContext context = _factory.PageContext("admin");
        IRenderedComponent<MudPopoverProvider> popovers = context.Render<MudPopoverProvider>();
        IRenderedComponent<MudDialogProvider> dialogs = context.Render<MudDialogProvider>();
        IRenderedComponent<AutomationDetails> page = Details(context, id);

        Button(page, "Add data share");
        IRenderedComponent<AddDataShareModal> share = dialogs.WaitForComponent<AddDataShareModal>(Slow);
        // The adornment button on the source field opens the snapshot picker in the dialog
        // provider.
        share.Find(".mud-input-adornment button").Click();
        dialogs.PickSnapshot(sourceTitle, sourceTitle + " v1");
        // Confirm becomes enabled once the picked snapshot has loaded. Last is used so that a
        // Confirm button from another dialog is not taken.
        dialogs.WaitForAssertion(() => Assert.False(dialogs.FindAll("button").Last(b => b.TextContent.Contains("Confirm")).HasAttribute("disabled")), Slow);
        // Section 1, question 0 of the source form is "The crowd".
        QuestionModel source = sourceForm.Sections[1].Questions[0];
        share.WaitForComponent<MudSelect<Guid>>(Slow);
        await share.InvokeAsync(() => share.FindComponent<MudSelect<Guid>>().Instance.ValueChanged.InvokeAsync(source.QuestionId));
        share.Find("form").Submit();
        // The target question was preselected: the first of the automation's snapshot.
        page.WaitForAssertion(() => Assert.Contains($"{sourceTitle} v1{source.Text}{form.Sections[0].Questions[0].Text}", Row(page, 1, sourceTitle).TextContent), Slow);

        // MudBlazor renders the menu's items in the popover provider, not in the page, so the item
        // is looked up there after the page's menu button is clicked.
        void Menu(string item)
        {
            page.Find(".mud-menu button").Click();
            popovers.WaitForAssertion(() => popovers.FindAll(".mud-list-item").First(i => i.TextContent.Contains(item)).Click(), Slow);
        }
        Menu("Add personal access");
        IRenderedComponent<AddPersonalAccessModal> person = dialogs.WaitForComponent<AddPersonalAccessModal>(Slow);
        // Person number 7. Row later finds that entry by the text "7".
        person.Find("input").Change("7");
        await person.InvokeAsync(() => person.FindComponent<MudSelect<AccessPolicy>>().Instance.ValueChanged.InvokeAsync(AccessPolicy.Write));
        person.Find("form").Submit();
        page.WaitForAssertion(() => Assert.Contains("Write", Row(page, 2, "7").TextContent), Slow);
        Menu("Add role access");
        IRenderedComponent<AddRoleAccessModal> role = dialogs.WaitForComponent<AddRoleAccessModal>(Slow);
        await role.InvokeAsync(() => role.FindComponent<MudSelect<MatchRole>>().Instance.ValueChanged.InvokeAsync(MatchRole.Referee));
        await role.InvokeAsync(() => role.FindComponent<MudSelect<AccessPolicy>>().Instance.ValueChanged.InvokeAsync(AccessPolicy.Full));
        role.Find("form").Submit();
        page.WaitForAssertion(() => Assert.Contains("Full", Row(page, 2, "Referee").TextContent), Slow);

        // Removing the share empties the shares table. Removing the personal entry leaves only the
        // role entry, which the backend then lists as "-/Referee/Full" (no person).
        Row(page, 1, sourceTitle).QuerySelector("button")!.Click();
        page.WaitForAssertion(() => Assert.Empty(page.FindAll("tbody")[1].QuerySelectorAll("tr")), Slow);
        Row(page, 2, "7").QuerySelector("button")!.Click();
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody")[2].QuerySelectorAll("tr")), Slow);
        GetAutomationByIdResponse stored = await GetAsync(id);
        Assert.Empty(stored.DataShares);
        Assert.Equal("-/Referee/Full", string.Join(",", stored.AccessList.Select(a => $"{a.PersonId?.ToString() ?? "-"}/{a.Role}/{a.Access}")));
    }

    [Fact]
    public async Task A_run_from_the_dialog_makes_one_report_per_match_and_a_second_run_none()
    {
        Guid id = await AutomationAsync((await SnapshotAsync()).TemplateId, null, Tournament);
        // The linked tournament's match ids, sorted so they can be compared with the reports'
        // match ids sorted the same way.
        int[] matches = Store.Matches.Where(m => m.Match.TournamentId == Tournament).Select(m => m.Match.MatchId).Order().ToArray();
        await using BunitContext context = _factory.PageContext("admin");
        IRenderedComponent<MudDialogProvider> dialogs = context.Render<MudDialogProvider>();
        IRenderedComponent<AutomationDetails> page = Details(context, id);
        // The run button is found by its play-icon path. The dialog's summary must contain every
        // given message, and closing it must remove the dialog, so the next call opens a fresh
        // one.
        void Run(params string[] messages)
        {
            page.FindAll("button").First(b => b.InnerHtml.Contains("M8 5v14l11-7z")).Click();
            dialogs.WaitForComponent<ExecuteAutomationModal>(Slow);
            dialogs.Click("Run Automation");
            dialogs.WaitForAssertion(() => Assert.All(messages, m => Assert.Contains(m, dialogs.Markup)), Slow);
            dialogs.Click("Close");
            dialogs.WaitForAssertion(() => Assert.Empty(dialogs.FindComponents<ExecuteAutomationModal>()), Slow);
        }

        // The first run makes one report per match of RLW-2526, nine in all, and finds none
        // already there.
        Run($"{matches.Length} reports created.", "0 reports already existed.");
        // Equal sorted ids mean no match got two reports and none got no report.
        Assert.Equal(matches, ReportsOf(id).Select(r => r.MatchId).Order());
        // The second run finds a report for every match and makes none, so the count stays at the
        // match count.
        Run("0 reports created.", $"{matches.Length} reports already existed.");
        Assert.Equal(matches.Length, ReportsOf(id).Count);
    }

    [Fact]
    public async Task A_run_after_a_version_change_moves_the_reports_in_progress_and_drops_the_answers_the_version_no_longer_takes()
    {
        (Guid templateId, string title, FormModel form) = await SnapshotAsync();
        Guid id = await AutomationAsync(templateId, null, Tournament);
        // Sent directly to the backend. It makes a version-1 report for each of the tournament's
        // nine matches.
        await _factory.Send("admin", new ExecuteAutomationCommand { AutomationId = id });
        List<ReportEntity> reports = ReportsOf(id);
        QuestionModel pitch = form.Sections[0].Questions[0], crowd = form.Sections[1].Questions[0];
        async Task Answer(ReportEntity report, QuestionModel question, AnswerModel answer)
            => Assert.True((await _factory.Send("admin", new AddOrEditAnswerCommand { ReportId = report.ReportId, QuestionId = question.QuestionId, Answer = new AnswerRowModel(new[] { answer }) })).Succeeded);
        // The first three reports get pitch counts of 7, 3 and 3 and a ticked crowd box. The third
        // is then submitted, so only the other eight stay in progress.
        foreach ((ReportEntity report, int count) in reports.Take(3).Zip(new[] { 7, 3, 3 }))
        {
            // Fields[1] of "The pitch" holds its count, and Fields[0] of "The crowd" holds its
            // checkbox.
            await Answer(report, pitch, new IntAnswerModel(pitch.Fields[1].FieldId, count));
            await Answer(report, crowd, new CheckboxAnswerModel(crowd.Fields[0].FieldId, true));
        }
        await _factory.Send("admin", new ChangeReportStatusCommand { ReportId = reports[2].ReportId, Change = ReportStatusChange.Submit });
        // Version 2: "The crowd" is gone and "The pitch" takes a count from 5 up.
        form.Sections.RemoveAt(1);
        ((GreaterThanValueModel)((AllModel)pitch.ValidationRules[0].ValidWhen!).Predicates[1]).Value = 5;
        // Sending the edited form under the same template id changes the template, so the snapshot
        // taken next is version 2.
        await _factory.Send("admin", new CreateOrEditTemplateCommand { TemplateId = templateId, Title = title, Form = form });
        await _factory.Send("admin", new MakeSnapshotCommand { TemplateId = templateId, Title = title + " v2" });
        // Points the automation at version 2 with the same options as before, so the next run
        // differs only by version.
        Assert.True((await _factory.Send("admin", new UpdateAutomationOptionsCommand { AutomationId = id, TemplateId = templateId, Version = 2, PublishDaysBeforeDueDate = 14, SyncDueDateFromMatchWithOffset = TimeSpan.FromDays(2) })).Succeeded);

        await using BunitContext context = _factory.PageContext("admin");
        IRenderedComponent<MudDialogProvider> dialogs = context.Render<MudDialogProvider>();
        IRenderedComponent<AutomationDetails> page = Details(context, id);
        page.FindAll("button").First(b => b.InnerHtml.Contains("M8 5v14l11-7z")).Click();
        dialogs.Click("Run Automation");
        // Every report except the submitted one is moved: with nine reports, "8 reports updated.".
        dialogs.WaitForAssertion(() => Assert.Contains($"{reports.Count - 1} reports updated.", dialogs.Markup), Slow);

        // Per report its version and, per question it opens with, the saved counts or ticks.
        async Task<string> Opened(ReportEntity report)
        {
            List<string> questions = new();
            foreach (ReportQuestionResponse question in (await _factory.Send("admin", new GetReportByIdQuery { ReportId = report.ReportId })).Data.Sections.SelectMany(s => s.Questions))
            {
                // Gets the saved rows for each question. Each row shows the pitch count if it has
                // that field, otherwise the crowd tick, and rows are joined with "+". A question
                // with no rows leaves only its text and a trailing space.
                var rows = (await _factory.Send("admin", new GetQuestionAnswersByIdQuery { ReportId = report.ReportId, QuestionId = question.Question.QuestionId })).Data.Rows!;
                questions.Add($"{question.Question.Text} {string.Join("+", rows.Select(r => r.Data.Retrieve(pitch.Fields[1].FieldId) ?? r.Data.Retrieve(crowd.Fields[0].FieldId)))}");
            }
            // report.Version is read from the live store entity, so it shows the version after the
            // run.
            return $"{report.Version}: {string.Join(", ", questions)}";
        }
        // Report 0 keeps its count of 7, which passes the new rule. Report 1's count of 3 fails
        // it, so that row is dropped. Both lose "The crowd". Report 2 was submitted, so it stays
        // on version 1 with both answers.
        Assert.Equal("2: The pitch 7", await Opened(reports[0]));
        Assert.Equal("2: The pitch ", await Opened(reports[1]));
        Assert.Equal("1: The pitch 3, The crowd True", await Opened(reports[2]));
    }

    [Fact]
    public async Task A_run_copies_options_access_and_data_shares_and_sets_the_due_date_by_offset_or_fixed()
    {
        (Guid templateId, string title, FormModel form) = await SnapshotAsync();
        // The fixed date is already UTC, and ReportFactory.DueDate marks it as UTC either way.
        DateTime fixedDue = new(2027, 6, 30, 12, 0, 0, DateTimeKind.Utc);
        // byOffset sets the due date 6 hours before each match, publishes 5 days ahead and submits
        // automatically. byDate uses fixedDue with no offset. Both link OLN-2627, which has 15
        // matches.
        Guid byOffset = await AutomationAsync(templateId, c => { c.SyncDueDateFromMatchWithOffset = TimeSpan.FromHours(-6); c.PublishDaysBeforeDueDate = 5; c.AutoSubmit = true; }, "OLN-2627");
        Guid byDate = await AutomationAsync(templateId, c => { c.SyncDueDateFromMatchWithOffset = null; c.FixedDueDateUTC = fixedDue; }, "OLN-2627");
        // Access entries and the data share are added to byOffset only, so byDate's reports show
        // that nothing is copied when an automation has none.
        await _factory.Send("admin", new GiveAccessToPersonCommand { AutomationId = byOffset, PersonId = 7, Access = AccessPolicy.Write, Description = "Observer" });
        await _factory.Send("admin", new GiveAccessToRoleCommand { AutomationId = byOffset, Role = MatchRole.Home, Access = AccessPolicy.Read });
        QuestionModel source = form.Sections[1].Questions[0], target = form.Sections[0].Questions[0];
        // The share takes "The crowd" from this template's own version-1 snapshot into "The
        // pitch".
        await _factory.Send("admin", new AddDataShareCommand { AutomationId = byOffset, SourceTemplateId = templateId, SourceVersion = 1, SourceQuestionId = source.QuestionId, QuestionId = target.QuestionId });

        Assert.True((await _factory.Send("admin", new ExecuteAutomationCommand { AutomationId = byOffset })).Succeeded);
        Assert.True((await _factory.Send("admin", new ExecuteAutomationCommand { AutomationId = byDate })).Succeeded);

        List<ReportEntity> offsetReports = ReportsOf(byOffset), dateReports = ReportsOf(byDate);
        Assert.Equal(15, offsetReports.Count);
        Assert.All(offsetReports, r =>
        {
            // The due date is the match's date minus 6 hours: a match at 18:00 UTC gives a due
            // date of 12:00 UTC the same day.
            Assert.Equal(Store.FindMatch(r.MatchId)!.Match.DateUTC!.Value.AddHours(-6), r.DueDateUTC);
            Assert.Equal((templateId, 1, title + " v1", 5, true), (r.TemplateId, r.Version, r.SnapshotTitle, r.Options.PublishDaysBeforeDueDate, r.Options.AutoSubmit));
            // Each entry prints person or "-", role or "-", level and description, in the order
            // the entries were added. The role entry has no description, so the string ends in
            // "/".
            Assert.Equal("7/-/Write/Observer,-/Home/Read/", string.Join(",", r.AccessList.Select(a => $"{a.PersonId?.ToString() ?? "-"}/{a.Role?.ToString() ?? "-"}/{a.Access}/{a.Description}")));
            Assert.Equal((target.QuestionId, source.QuestionId, source.Text, target.Text),
                (r.DataShares.Single().QuestionId, r.DataShares.Single().SourceQuestionId, r.DataShares.Single().SourceQuestionText, r.DataShares.Single().QuestionText));
        });
        Assert.Equal(15, dateReports.Count);
        // Every byDate report has the same fixed due date, whatever its match's date.
        Assert.All(dateReports, r => Assert.Equal(fixedDue, r.DueDateUTC));
        Assert.All(dateReports, r => Assert.Empty(r.AccessList));
    }

    [Fact]
    public async Task Revoking_from_a_person_leaves_role_entries_and_revoking_from_a_role_leaves_personal_ones()
    {
        Guid id = await AutomationAsync((await SnapshotAsync()).TemplateId);
        await _factory.Send("admin", new GiveAccessToPersonCommand { AutomationId = id, PersonId = 1, Access = AccessPolicy.Write });
        await _factory.Send("admin", new GiveAccessToRoleCommand { AutomationId = id, Role = MatchRole.Referee, Access = AccessPolicy.Write });
        await _factory.Send("admin", new GiveAccessToRoleCommand { AutomationId = id, Role = MatchRole.Home, Access = AccessPolicy.Read });
        // A person entry prints its number and a role entry its role, each followed by its level.
        async Task<string> Entries() => string.Join(",", (await GetAsync(id)).AccessList.Select(a => $"{a.PersonId?.ToString() ?? a.Role.ToString()}/{a.Access}"));

        // Revoking Referee's Write removes only that role entry, and the person's entry stays.
        Assert.True((await _factory.Send("admin", new RevokeAccessFromRoleCommand { AutomationId = id, Role = MatchRole.Referee, Access = AccessPolicy.Write })).Succeeded);
        Assert.Equal("1/Write,Home/Read", await Entries());
        Assert.True((await _factory.Send("admin", new RevokeAccessFromPersonCommand { AutomationId = id, PersonId = 1, Access = AccessPolicy.Write })).Succeeded);
        Assert.Equal("Home/Read", await Entries());
        // The level is part of the entry: Home holds Read, not Write.
        Assert.False((await _factory.Send("admin", new RevokeAccessFromRoleCommand { AutomationId = id, Role = MatchRole.Home, Access = AccessPolicy.Write })).Succeeded);
    }

    [Fact]
    public async Task Validators_name_what_is_missing_and_the_backend_refuses_the_same()
    {
        // Collects the distinct error messages in the order the validator reports them, so a
        // message raised by several rules counts once.
        static string[] Errors<T>(IValidator<T> validator, T command) => validator.Validate(command).Errors.Select(e => e.ErrorMessage).Distinct().ToArray();

        Assert.Equal(new[] { "Pick a snapshot.", "Set an offset from the match or a fixed due date.", "Name is required." },
            Errors(new CreateAutomationCommandValidator(), new CreateAutomationCommand()));
        // TemplateId is set but Version is left at 0, publish days are negative, and both due-date
        // modes are set. TimeSpan.Zero still counts as a set offset.
        UpdateAutomationOptionsCommand both = new() { TemplateId = Guid.NewGuid(), PublishDaysBeforeDueDate = -1, SyncDueDateFromMatchWithOffset = TimeSpan.Zero, FixedDueDateUTC = DateTime.UtcNow };
        Assert.Equal(new[] { "Pick a version of the snapshot.", "Publish days must be 0 or more.", "Set either an offset or a fixed due date, not both." },
            Errors(new UpdateAutomationOptionsCommandValidator(), both));
        Assert.Equal(new[] { "Name is required." }, Errors(new ChangeDescriptionCommandValidator(), new ChangeDescriptionCommand { Description = "x" }));
        Assert.Equal(new[] { "Pick a snapshot.", "Pick a source question." }, Errors(new AddDataShareCommandValidator(), new AddDataShareCommand()));
        Assert.Equal(new[] { "Enter the person's number." }, Errors(new GiveAccessToPersonCommandValidator(), new GiveAccessToPersonCommand()));
        // 9 is not a defined AccessPolicy value. The test checks only that exactly one distinct
        // message comes back, not its text.
        Assert.Single(Errors(new GiveAccessToRoleCommandValidator(), new GiveAccessToRoleCommand { Access = (AccessPolicy)9 }));

        Guid id = await AutomationAsync((await SnapshotAsync()).TemplateId);
        // The same invalid command, now aimed at a real automation, is sent to the backend, which
        // must refuse it with the validator's message too.
        both.AutomationId = id;
        IResult refused = await _factory.Send("admin", both);
        Assert.False(refused.Succeeded);
        Assert.Contains("Set either an offset or a fixed due date, not both.", refused.Messages);
    }
}
