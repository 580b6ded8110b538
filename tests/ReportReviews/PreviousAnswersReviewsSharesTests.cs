/*
 * Builds reports straight into the backend's StubStore under its lock, then checks previous
 * answers, reviews and data shares. Each check goes through the rendered report page, the
 * mediator, or both. Report() puts a one-section form into a version-1 snapshot, creates the
 * report through ReportFactory with a due date and access entries, and may add a single text
 * answer to the first question. xUnit makes a new class instance per test, so each test gets fresh
 * template, question and field ids. The fixture and its store are shared, and reports left by
 * earlier tests stay in the store.
 */
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Models;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Fields;
using Welvevex.Matchreporting.Application.Features.Reporting.Commands;
using Welvevex.Matchreporting.Application.Features.Reporting.Models;
using Welvevex.Matchreporting.Application.Features.Reporting.Models.Answers;
using Welvevex.Matchreporting.Application.Features.Reporting.Queries;
using Welvevex.Matchreporting.Core.Enums;
using Welvevex.Matchreporting.Forms.FieldSets;
using Welvevex.Matchreporting.Stubs.Server.Store;
using Welvevex.Matchreporting.Tests.Helpers;
using ReportPage = Welvevex.Matchreporting.Client.Pages.Reports.Report;

namespace Welvevex.Matchreporting.Tests.ReportReviews;

/// <summary>
/// Previous answers, team-rating reviews and data shares, on reports of the seeded team T1's
/// matches (home T1: 2007 vs T4, 2013 vs T2; away: 2004 at T5, 2010 at T3, 2016 at T6, 1007 at T2).
/// Each test makes its own template, so the reports of other tests never count.
/// </summary>
public class PreviousAnswersReviewsSharesTests : IClassFixture<StandInFactory>
{
    /// <summary>
    /// One backend per class, shared by all tests in it.
    /// </summary>
    private readonly StandInFactory _factory;
    /// <summary>
    /// Previous answers are only looked up among reports of the same template (the "other template"
    /// report shows this). A fresh id per test keeps other tests' reports out of the count.
    /// </summary>
    private readonly Guid _templateId = Guid.NewGuid();
    private readonly Guid _question = Guid.NewGuid();
    private readonly Guid _field = Guid.NewGuid();

    public PreviousAnswersReviewsSharesTests(StandInFactory factory) => _factory = factory;

    /// <summary>
    /// Every question made here has the same text and one single-line text field, _field. Unless an
    /// id is given, every question shares _question, so reports built from these questions line up
    /// question for question.
    /// </summary>
    private QuestionModel Question(int previous = 0, TargetMatch target = TargetMatch.Home, bool review = false, Guid? id = null) => new()
    {
        QuestionId = id ?? _question, Text = "The pitch", ShowNPreviousAnswers = previous, PreviousAnswersTarget = target, EnableTeamRatingReview = review,
        Fields = { new TextFieldModel { FieldId = _field, Label = "Remark", Rows = 1 } }
    };

    /// <summary>A report of the template on the match; home edits it, the person P1 (user "referee") reviews it.</summary>
    private Guid Report(int matchId, string? answer, IEnumerable<QuestionModel> questions, Guid? templateId = null, string title = "Pitch report", params DataShareModel[] shares)
    {
        // The store is the one the backend serves from, so changes made under its lock are visible
        // to the next request.
        StubStore store = _factory.Services.GetRequiredService<StubStore>();
        lock (store.Sync)
        {
            // One section titled "Ground" holds all the given questions.
            FormModel form = new() { Sections = { new SectionModel { SectionId = Guid.NewGuid(), Title = "Ground" } } };
            form.Sections[0].Questions.AddRange(questions);
            // Version 1 matches the SourceVersion used by the data share test.
            StoredSnapshot snapshot = new() { TemplateId = templateId ?? _templateId, Version = 1, Title = title, Form = form };
            // The due date is seven days ahead and publishing starts 30 days before it, so the
            // report is already published. The Home role may write, and person 1 gets full access.
            ReportEntity report = ReportFactory.Create(snapshot, store.FindMatch(matchId)!.Match, title, null, null,
                new ReportOptions { FixedDueDateUTC = DateTime.UtcNow.AddDays(7), PublishDaysBeforeDueDate = 30 },
                new[] { new AccessEntry { Role = MatchRole.Home, Access = AccessPolicy.Write }, new AccessEntry { PersonId = 1, Access = AccessPolicy.Full } },
                shares).Data;
            // A null answer leaves the report with no rows. An answer goes only to the first
            // question, so any later question stays empty.
            if (answer is not null)
            {
                // The answer row has a single text answer on _field. It is added straight to the
                // entity, without going through a command.
                report.AnswersOf(questions.First().QuestionId).Add(new AnswerEntity
                {
                    AnswerId = Guid.NewGuid(), Row = new AnswerRowModel(new AnswerModel[] { new TextAnswerModel(_field, answer) })
                });
            }
            // The report is added to the store while the lock is still held, so no request sees it
            // half built.
            store.Reports.Add(report);
            return report.ReportId;
        }
    }

    /// <summary>
    /// The question text appears before the answers finish loading. The page is ready only when
    /// every skeleton is gone.
    /// </summary>
    private static IRenderedComponent<ReportPage> Open(BunitContext context, Guid reportId)
    {
        var page = context.Render<ReportPage>(p => p.Add(x => x.ReportId, reportId));
        page.WaitForAssertion(() => Assert.Contains("The pitch", page.Markup), DialogSteps.Slow);
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".mud-skeleton")), DialogSteps.Slow);
        return page;
    }

    [Fact]
    public async Task The_later_report_offers_the_earlier_answer_and_applying_it_fills_the_row()
    {
        // The earlier report is on match 2010 and holds "muddy". Both questions ask for one
        // previous answer.
        Report(2010, "muddy", new[] { Question(previous: 1) });
        Guid later = Report(2013, null, new[] { Question(previous: 1) });
        await using BunitContext context = _factory.PageContext("home");
        // The dialog provider must be rendered in the same context before the page opens any
        // dialog.
        var dialogs = context.Render<MudDialogProvider>();
        var page = Open(context, later);

        // The button inside the tooltip opens the previous answers dialog.
        page.Find(".mud-tooltip-root button").Click();
        dialogs.WaitForAssertion(() => Assert.Contains("Matchday 4", dialogs.Markup), DialogSteps.Slow);
        Assert.Contains("muddy", dialogs.Markup);
        dialogs.Click("Apply");

        // The applied value fills the input but is not saved yet, so the save button becomes
        // enabled.
        page.WaitForAssertion(() => Assert.Equal("muddy", page.Find(".mud-card input").GetAttribute("value")), DialogSteps.Slow);
        page.WaitForAssertion(() => Assert.Null(page.Find("button[aria-label=save]").GetAttribute("disabled")), DialogSteps.Slow);
    }

    [Fact]
    public async Task Applying_the_earlier_rows_to_a_table_with_a_minimum_replaces_the_saved_rows()
    {
        Guid earlier = Report(2010, "muddy", new[] { Question(previous: 1) });
        Guid later = Report(2013, "dry", new[] { Question(previous: 1) });
        StubStore store = _factory.Services.GetRequiredService<StubStore>();
        lock (store.Sync)
        {
            // Both reports get a table field set with at least one row. The change is made under
            // the lock, before the page loads them.
            store.FindReport(earlier)!.Form.Sections[0].FieldSet = store.FindReport(later)!.Form.Sections[0].FieldSet = new TableFieldSet { MinRows = 1 };
        }
        await using BunitContext context = _factory.PageContext("home");
        var dialogs = context.Render<MudDialogProvider>();
        var page = Open(context, later);

        page.Find(".mud-tooltip-root button").Click();
        dialogs.Click("Apply");

        // Apply replaces the table's rows: the saved "dry" row is gone and only "muddy" remains.
        page.WaitForAssertion(() => Assert.Equal(new[] { "muddy" }, page.FindAll(".mud-table-body input").Select(i => i.GetAttribute("value"))), DialogSteps.Slow);
        await page.Find("button[aria-label=save]").ClickAsync(new());
        // A disabled save button means nothing is left unsaved.
        page.WaitForAssertion(() => Assert.True(page.Find("button[aria-label=save]").HasAttribute("disabled")), DialogSteps.Slow);
        var rows = await _factory.Send("home", new GetQuestionAnswersByIdQuery { ReportId = later, QuestionId = _question });
        // The backend holds only the applied row, so the old row was removed there too.
        Assert.Equal(new object[] { "muddy" }, rows.Data.Rows!.Select(r => r.Data.Retrieve(_field)));
    }

    [Fact]
    public async Task Previous_answers_come_from_the_N_latest_earlier_reported_matches_of_the_target_team()
    {
        // The first question looks at the home team with N = 2. The second looks at the away team
        // with N = 5 and gets its own id.
        QuestionModel[] questions = { Question(previous: 2), Question(previous: 5, target: TargetMatch.Away, id: Guid.NewGuid()) };
        Report(2004, "2004", questions);
        Report(2007, "2007", questions);
        Report(2010, "2010", questions);
        Report(2016, "later", questions);
        Report(1007, "at T2", questions);
        // Match 2001 uses a different template, so it never counts as a previous report.
        Report(2001, "other template", questions, templateId: Guid.NewGuid());
        Guid current = Report(2013, null, questions);

        var home = await _factory.Send("home", new GetPreviousQuestionAnswersByIdQuery { ReportId = current, QuestionId = _question });
        var away = await _factory.Send("home", new GetPreviousQuestionAnswersByIdQuery { ReportId = current, QuestionId = questions[1].QuestionId });

        // T1 (home): the two latest before 2013-11-07, newest first; 2016 is later, 2004 beyond N.
        Assert.Equal(new[] { 2010, 2007 }, home.Data.PreviousReports!.Select(p => p.Match.MatchId));
        Assert.Equal("2010", ((TextAnswerModel)home.Data.PreviousReports!.First().Answers.Single().Data.Fields[0]).Value);
        // T2 (away): only its own earlier match counts; the second question has no rows there.
        Assert.Equal(new[] { 1007 }, away.Data.PreviousReports!.Select(p => p.Match.MatchId));
        // Report() answers only the first question, so the second question has no rows in match
        // 1007's report.
        Assert.Empty(away.Data.PreviousReports!.Single().Answers);
    }

    [Fact]
    public async Task A_reviewer_rates_a_row_for_both_teams_and_the_rating_shows_after_reload()
    {
        Guid reportId = Report(2013, "dry", new[] { Question(review: true) });
        // The home editor submits first; the review is done on the submitted report.
        await _factory.Send("home", new ChangeReportStatusCommand { ReportId = reportId, Change = ReportStatusChange.Submit });
        // The referee is person 1, who has full access through the access entries.
        await using BunitContext context = _factory.PageContext("referee");
        var dialogs = context.Render<MudDialogProvider>();
        var page = Open(context, reportId);

        // The header's button group holds save and review. The button that is not save opens the
        // review dialog.
        page.WaitForAssertion(() => page.Find(".mud-card-header .mud-button-group-root button:not([aria-label=save])").Click(), DialogSteps.Slow);
        dialogs.WaitForAssertion(() => Assert.Contains("Review answers", dialogs.Markup), DialogSteps.Slow);
        // One radio group per team: the first option of the home group and the third of the away
        // group. The rendered ratings are expected as "H+" and "A-".
        dialogs.FindAll(".mud-radio-group")[0].QuerySelectorAll("input[type=radio]")[0].Click();
        dialogs.FindAll(".mud-radio-group")[1].QuerySelectorAll("input[type=radio]")[2].Click();
        // Ok is a submit button outside the form, tied to it by its form attribute, which bunit does not follow.
        dialogs.WaitForAssertion(() => Assert.Null(dialogs.FindAll("button").Last(b => b.TextContent.Contains("Ok")).GetAttribute("disabled")), DialogSteps.Slow);
        dialogs.Find("form").Submit();

        page.WaitForAssertion(() => Assert.Contains("H+", page.Markup), DialogSteps.Slow);
        // A new context loads the report again from the backend, so the rating must have been
        // stored, not just rendered.
        await using BunitContext again = _factory.PageContext("referee");
        var reloaded = Open(again, reportId);
        reloaded.WaitForAssertion(() => Assert.Contains("H+", reloaded.Markup), DialogSteps.Slow);
        Assert.Contains("A-", reloaded.Markup);
        // Opened again, the saved review is valid as it stands: Ok is enabled before any change.
        var againDialogs = again.Render<MudDialogProvider>();
        // The rating chip is itself a button that reopens the review dialog.
        reloaded.FindAll("button").First(b => b.TextContent.Contains("H+")).Click();
        againDialogs.WaitForAssertion(() => Assert.Null(againDialogs.FindAll("button").Last(b => b.TextContent.Contains("Ok")).GetAttribute("disabled")), DialogSteps.Slow);
        var state = await _factory.Send("referee", new GetReportByIdQuery { ReportId = reportId });
        // Submitting and then reviewing leaves the report InReview.
        Assert.Equal(ReportStatus.InReview, state.Data.State.Status);
    }

    [Fact]
    public async Task A_reviewer_changes_an_answer_of_a_submitted_report_and_it_is_there_after_reload()
    {
        Guid reportId = Report(2013, "dry", new[] { Question() });
        await _factory.Send("home", new ChangeReportStatusCommand { ReportId = reportId, Change = ReportStatusChange.Submit });
        await using BunitContext context = _factory.PageContext("referee");
        var page = Open(context, reportId);

        // The referee edits the answer of the submitted report, which is allowed for this user.
        page.Find(".mud-card input").Change("soaked");
        await page.Find("button[aria-label=save]").ClickAsync(new());

        // Save disables itself once the change is stored.
        page.WaitForAssertion(() => Assert.True(page.Find("button[aria-label=save]").HasAttribute("disabled")), DialogSteps.Slow);
        await using BunitContext again = _factory.PageContext("referee");
        var reloaded = Open(again, reportId);
        reloaded.WaitForAssertion(() => Assert.Equal("soaked", reloaded.Find(".mud-card input").GetAttribute("value")), DialogSteps.Slow);
        // The editor, who may not review, stays refused.
        var rows = await _factory.Send("home", new GetQuestionAnswersByIdQuery { ReportId = reportId, QuestionId = _question });
        // The home editor sends its own row back unchanged, under the same AnswerId.
        var refused = await _factory.Send("home", new AddOrEditAnswerCommand { ReportId = reportId, QuestionId = _question, AnswerId = rows.Data.Rows!.Single().AnswerId, Answer = rows.Data.Rows!.Single().Data });
        Assert.False(refused.Succeeded);
    }

    [Fact]
    public async Task A_review_is_refused_without_review_permission()
    {
        Guid reportId = Report(2013, "dry", new[] { Question(review: true) });
        var rows = await _factory.Send("home", new GetQuestionAnswersByIdQuery { ReportId = reportId, QuestionId = _question });
        // Only the home team is rated; the away rating is left at its default.
        ReviewModel review = new() { Rating = { HomeTeam = RatingScore.Positive } };

        var refused = await _factory.Send("home", new ReviewQuestionCommand { ReportId = reportId, QuestionId = _question, AnswerId = rows.Data.Rows!.Single().AnswerId, Review = review });

        Assert.False(refused.Succeeded);
        Assert.Contains("You may not review this report.", refused.Messages);
        // Reading as the referee shows that the refused review stored nothing.
        var reviews = await _factory.Send("referee", new GetQuestionReviewByIdQuery { ReportId = reportId, QuestionId = _question });
        Assert.Empty(reviews.Data.Rows!);
    }

    [Fact]
    public async Task A_data_share_shows_the_source_reports_answers_read_only()
    {
        Guid sourceTemplate = Guid.NewGuid(), sourceQuestion = Guid.NewGuid();
        // The source report is on the same match but uses its own template, question and title.
        Report(2013, "soaked", new[] { Question(id: sourceQuestion) }, templateId: sourceTemplate, title: "Referee report");
        // The share maps this report's question to the source template's version 1 and its
        // question.
        Guid reportId = Report(2013, null, new[] { Question() }, shares: new DataShareModel
        {
            QuestionId = _question, SourceTemplateId = sourceTemplate, SourceVersion = 1, SourceQuestionId = sourceQuestion
        });
        await using BunitContext context = _factory.PageContext("home");
        // The data share opens in a popover, so the test captures a provider's markup to read it.
        var popovers = context.Render<MudPopoverProvider>();
        var page = Open(context, reportId);

        // Hovering the tooltip in the question heading opens the shared answers.
        await page.Find("h6 .mud-tooltip-root").TriggerEventAsync("onpointerenter", new Microsoft.AspNetCore.Components.Web.PointerEventArgs());

        popovers.WaitForAssertion(() => Assert.Contains("Referee report", popovers.Markup), DialogSteps.Slow);
        popovers.WaitForAssertion(() => Assert.Contains("soaked", popovers.Find(".mud-popover input").GetAttribute("value")), DialogSteps.Slow);
        // Every shared input is disabled or read-only, and no save button is offered.
        Assert.All(popovers.FindAll(".mud-popover input"), input => Assert.True(input.HasAttribute("disabled") || input.HasAttribute("readonly")));
        Assert.Empty(popovers.FindAll(".mud-popover button[aria-label=save]"));
    }
}
