/*
 * Exercises the report page in bunit against the in-process backend, and sends the reporting
 * commands and queries directly. Each test starts from a fresh report returned by
 * _factory.CreateReport. The report has a "simple" question with one field of each type and a
 * table question, and the sample carries their ids. Page checks wait until both question texts are
 * present and no skeleton remains. They then change inputs, click save or status buttons, and
 * confirm the result through the save button's disabled state, a reload in a new context, or a
 * query. Different users ("home", "away", "referee") show what each may edit, submit or close.
 */
using AngleSharp.Dom;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Reporting.Commands;
using Welvevex.Matchreporting.Application.Features.Reporting.Models;
using Welvevex.Matchreporting.Application.Features.Reporting.Models.Answers;
using Welvevex.Matchreporting.Application.Features.Reporting.Queries;
using Welvevex.Matchreporting.Client.Extensions;
using Welvevex.Matchreporting.Client.Shared.Reports.Fields;
using Welvevex.Matchreporting.Core.Enums;
using Welvevex.Matchreporting.Forms;
using Welvevex.Matchreporting.Forms.Fields;
using Welvevex.Matchreporting.Forms.FieldSets;
using Welvevex.Matchreporting.Stubs.Server.Store;
using Welvevex.Matchreporting.Tests.Helpers;
using Microsoft.Extensions.DependencyInjection;
using ReportPage = Welvevex.Matchreporting.Client.Pages.Reports.Report;

namespace Welvevex.Matchreporting.Tests.Reporting;

public class ReportPageTests : IClassFixture<StandInFactory>
{
    private readonly StandInFactory _factory;

    public ReportPageTests(StandInFactory factory) => _factory = factory;

    /// <summary>
    /// Both question cards must have rendered and all skeletons gone before any input is read.
    /// </summary>
    private static IRenderedComponent<ReportPage> Open(BunitContext context, SampleReport sample)
    {
        var page = context.Render<ReportPage>(p => p.Add(x => x.ReportId, sample.ReportId));
        page.WaitForAssertion(() =>
        {
            Assert.Contains("The pitch", page.Markup);
            Assert.Contains("The players", page.Markup);
            Assert.Empty(page.FindAll(".mud-skeleton"));
        }, TimeSpan.FromSeconds(20));
        return page;
    }

    /// <summary>The simple question's card.</summary>
    private static IElement Pitch(IRenderedComponent<ReportPage> page)
        => page.FindAll(".mud-card").First(card => card.TextContent.Contains("The pitch"));

    /// <summary>
    /// The save button is looked up within one card or row, because every question card and table
    /// row has its own.
    /// </summary>
    private static IElement SaveButton(IElement card) => card.QuerySelector("button[aria-label=save]")!;

    [Fact]
    public async Task Opening_a_report_shows_its_match_questions_by_section_and_the_submit_button()
    {
        SampleReport sample = _factory.CreateReport();
        await using BunitContext context = _factory.PageContext("home");
        var page = Open(context, sample);

        Assert.Contains("Pitch report", page.Markup);
        Assert.Contains("Ground", page.Markup);
        Assert.Contains("People", page.Markup);
        // The home editor gets enabled inputs on the simple question.
        Assert.NotEmpty(Pitch(page).QuerySelectorAll("input:not([disabled])"));
        // The table question has no row yet, so the report is not valid: no submit, the status label.
        Assert.Contains("InProgress", page.Find("button[disabled]").TextContent);

        // Every field type and the field set come through the wire as their own types.
        var loaded = await _factory.Send("home", new GetReportByIdQuery { ReportId = sample.ReportId });
        Question pitch = loaded.Data.Sections[0].Questions[0].Question;
        // The order of the nine types must match the question's field order, so both the concrete
        // types and their order survive loading.
        Assert.Equal(new[] { typeof(TextField), typeof(IntField), typeof(DecimalField), typeof(DateField), typeof(TimeField), typeof(CheckboxField), typeof(SelectField), typeof(RadioField), typeof(FileField) },
            pitch.Fields.Select(f => f.GetType()));
        // The second section's question uses a table field set.
        Assert.IsType<TableFieldSet>(loaded.Data.Sections[1].Questions[0].Question.FieldSet);
        Assert.True(loaded.Data.Permissions.CanEdit);
    }

    [Fact]
    public async Task A_reader_sees_the_report_without_inputs_or_buttons()
    {
        SampleReport sample = _factory.CreateReport();
        // "away" may only read this report.
        await using BunitContext context = _factory.PageContext("away");
        var page = Open(context, sample);

        Assert.Empty(Pitch(page).QuerySelectorAll("input:not([disabled]), textarea:not([disabled])"));
        Assert.Empty(page.FindAll("button[aria-label=save]"));
        // The backend also refuses a save from the reader, even an empty row.
        var saved = await _factory.Send("away", new AddOrEditAnswerCommand { ReportId = sample.ReportId, QuestionId = sample.Table, Answer = new AnswerRowModel() });
        Assert.False(saved.Succeeded);
    }

    [Fact]
    public async Task A_value_breaking_a_rule_shows_its_message_and_blocks_save_and_a_valid_row_saves_and_reloads()
    {
        SampleReport sample = _factory.CreateReport();
        await using BunitContext context = _factory.PageContext("home");
        var page = Open(context, sample);

        // The second input is the int field. A value of 7 breaks its rule, so its message is
        // shown.
        Pitch(page).QuerySelectorAll("input")[1].Change("7");
        page.WaitForAssertion(() => Assert.Contains("At most five", Pitch(page).TextContent));
        Assert.True(SaveButton(Pitch(page)).HasAttribute("disabled"));
        // The rule state is also exposed by the rendered IntInputField component, not only in the
        // markup.
        Assert.False(page.FindComponent<IntInputField>().Instance.IsValid);

        Pitch(page).QuerySelectorAll("input")[1].Change("4");
        page.WaitForAssertion(() => Assert.DoesNotContain("At most five", Pitch(page).TextContent));
        Assert.True(page.FindComponent<IntInputField>().Instance.IsValid);
        await SaveButton(Pitch(page)).ClickAsync(new());
        // The save button disables itself once the row is stored.
        page.WaitForAssertion(() => Assert.True(SaveButton(Pitch(page)).HasAttribute("disabled")));

        var rows = await _factory.Send("home", new GetQuestionAnswersByIdQuery { ReportId = sample.ReportId, QuestionId = sample.Simple });
        // The value is stored as an int, not as the text typed.
        Assert.Equal(4, Assert.Single(rows.Data.Rows!).Data.Retrieve(sample.Count));

        await using BunitContext again = _factory.PageContext("home");
        var reloaded = Open(again, sample);
        // The reload in a new context shows the stored value.
        reloaded.WaitForAssertion(() => Assert.Equal("4", Pitch(reloaded).QuerySelectorAll("input")[1].GetAttribute("value")));
    }

    [Fact]
    public async Task Every_answer_type_keeps_its_value_through_the_wire_and_a_saved_row_is_edited_in_place()
    {
        SampleReport sample = _factory.CreateReport();
        FileDescriptorModel photo = new() { FileId = Guid.NewGuid(), Filename = "a.png", ContentType = "image/png", Size = 10 };
        AnswerRowModel row = new(new AnswerModel[]
        {
            new TextAnswerModel(sample.Text, "dry"), new IntAnswerModel(sample.Count, 3), new DecimalAnswerModel(sample.Amount, 1.5m),
            new DateAnswerModel(sample.Date, new DateTime(2026, 5, 1)), new TimeAnswerModel(sample.Time, new TimeSpan(15, 30, 0)),
            new CheckboxAnswerModel(sample.Check, false), new SelectAnswerModel(sample.Select, new[] { "sun", "rain" }),
            new RadioAnswerModel(sample.Radio, "b"), new FileAnswerModel(sample.File, new[] { photo })
        });
        // A command with no AnswerId adds a new row.
        var added = await _factory.Send("home", new AddOrEditAnswerCommand { ReportId = sample.ReportId, QuestionId = sample.Simple, Answer = row });
        Assert.True(added.Succeeded);
        // Only the Count field changes, from 3 to 5; the same row model is sent again.
        row.Apply(sample.Count, 5);
        // With the AnswerId, the row is edited in place and keeps its id.
        var edited = await _factory.Send("home", new AddOrEditAnswerCommand { ReportId = sample.ReportId, QuestionId = sample.Simple, AnswerId = added.Data.AnswerId, Answer = row });
        Assert.Equal(added.Data.AnswerId, edited.Data.AnswerId);
        // A second new row on the simple question is refused, so the question keeps one row.
        var second = await _factory.Send("home", new AddOrEditAnswerCommand { ReportId = sample.ReportId, QuestionId = sample.Simple, Answer = row });
        Assert.False(second.Succeeded);

        var loaded = Assert.Single((await _factory.Send("home", new GetQuestionAnswersByIdQuery { ReportId = sample.ReportId, QuestionId = sample.Simple })).Data.Rows!).Data;
        // GetValue returns boxed values, so the int 5, the decimal 1.5 and the date compare by
        // their types and values.
        Assert.Equal(new object?[] { "dry", 5, 1.5m, new DateTime(2026, 5, 1), new TimeSpan(15, 30, 0), false }, loaded.Fields.Take(6).Select(f => f.GetValue()));
        Assert.Equal(new[] { "sun", "rain" }, (IEnumerable<string>)loaded.Retrieve(sample.Select)!);
        Assert.Equal("b", loaded.Retrieve(sample.Radio));
        // The file descriptor must come back equal to the one sent.
        Assert.Equal(photo, Assert.Single((IEnumerable<FileDescriptorModel>)loaded.Retrieve(sample.File)!));
    }

    [Fact]
    public async Task A_rule_hides_a_field_and_resets_it_to_its_default_in_a_simple_set()
    {
        SampleReport sample = _factory.CreateReport();
        await using BunitContext context = _factory.PageContext("home");
        var page = Open(context, sample);
        // The text field is filled first, so the test's steps come before the rule is triggered.
        Pitch(page).QuerySelector("input")!.Change("wet and muddy");

        // Checking the box triggers the rule.
        Pitch(page).QuerySelector("input[type=checkbox]")!.Change(true);

        // The hidden field stays in the markup, wrapped in a d-none element.
        page.WaitForAssertion(() => Assert.NotNull(Pitch(page).QuerySelector(".d-none input")));
        // The hidden field takes its default value, "none".
        Assert.Equal("none", Pitch(page).QuerySelector(".d-none input")!.GetAttribute("value"));
    }

    [Fact]
    public async Task A_table_question_adds_rows_up_to_MaxRows_and_deletes_down_to_MinRows()
    {
        SampleReport sample = _factory.CreateReport();
        await using BunitContext context = _factory.PageContext("home");
        var page = Open(context, sample);
        // Both helpers look the elements up again on every call, because each render replaces the
        // elements.
        IElement Table() => page.FindAll(".mud-card").First(card => card.TextContent.Contains("The players"));
        IElement AddButton() => Table().QuerySelector(".mud-table-head button")!;

        await AddButton().ClickAsync(new());
        await AddButton().ClickAsync(new());
        // After two adds the add button is disabled: the table has reached its maximum of two
        // rows.
        page.WaitForAssertion(() => Assert.True(AddButton().HasAttribute("disabled")));
        // Only rows that contain an input count as answer rows.
        var rows = Table().QuerySelectorAll(".mud-table-body .mud-table-row").Where(r => r.QuerySelector("input") != null).ToList();
        Assert.Equal(2, rows.Count);

        rows[0].QuerySelector("input")!.Change("Ann");
        rows[1].QuerySelector("input")!.Change("Bob");

        // The unsaved second row goes without a request, and the first unsaved row stays.
        var deleteButtons = Table().QuerySelectorAll("button").Where(b => b.InnerHtml.Contains("M6 19c0")).ToList();
        // The second delete button belongs to Bob's unsaved row.
        await deleteButtons[1].ClickAsync(new());
        page.WaitForAssertion(() => Assert.Single(Table().QuerySelectorAll(".mud-table-body .mud-table-row input")));
        Assert.Equal("Ann", Table().QuerySelector(".mud-table-body .mud-table-row input")!.GetAttribute("value"));
        // Saving the first row stores Ann's row.
        await SaveButton(Table().QuerySelectorAll(".mud-table-body .mud-table-row").First(r => r.QuerySelector("input") != null)).ClickAsync(new());
        page.WaitForAssertion(() => Assert.True(SaveButton(Table().QuerySelectorAll(".mud-table-body .mud-table-row").First(r => r.QuerySelector("input") != null)).HasAttribute("disabled")));
        // MinRows holds on the page; the backend keeps it for submitting, not for deleting.
        Assert.True(Table().QuerySelectorAll("button").Single(b => b.InnerHtml.Contains("M6 19c0")).HasAttribute("disabled"));
    }

    [Fact]
    public async Task The_report_submits_when_valid_withdraws_and_a_reviewer_closes_it()
    {
        SampleReport sample = _factory.CreateReport();
        // The table question has no row yet, so the first submit fails.
        var invalid = await _factory.Send("home", new ChangeReportStatusCommand { ReportId = sample.ReportId, Change = ReportStatusChange.Submit });
        Assert.False(invalid.Succeeded);
        // One row in the table makes the report valid.
        await _factory.Send("home", new AddOrEditAnswerCommand
        {
            ReportId = sample.ReportId, QuestionId = sample.Table,
            Answer = new AnswerRowModel(new AnswerModel[] { new TextAnswerModel(sample.Player, "Ann") })
        });

        await using BunitContext context = _factory.PageContext("home");
        var page = Open(context, sample);
        await page.FindAll("button").First(b => b.TextContent.Contains("Submit")).ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("UnSubmit", page.Markup));
        // Once submitted, none of the simple question's inputs stay enabled. Select gives the
        // failure message the offending markup.
        page.WaitForAssertion(() => Assert.Empty(Pitch(page).QuerySelectorAll("input:not([disabled])").Select(i => i.OuterHtml)));

        // The editor may not close the report.
        var closedByEditor = await _factory.Send("home", new ChangeReportStatusCommand { ReportId = sample.ReportId, Change = ReportStatusChange.Close });
        Assert.False(closedByEditor.Succeeded);
        await page.FindAll("button").First(b => b.TextContent.Contains("UnSubmit")).ClickAsync(new());
        page.WaitForAssertion(() => Assert.DoesNotContain("UnSubmit", page.Markup));
        // Withdrawing sets the status back to InProgress in the backend.
        Assert.Equal(ReportStatus.InProgress, (await _factory.Send("home", new GetReportByIdQuery { ReportId = sample.ReportId })).Data.State.Status);

        // A reviewer, who may also edit, sees the close button once the report is in review.
        await _factory.Send("home", new ChangeReportStatusCommand { ReportId = sample.ReportId, Change = ReportStatusChange.Submit });
        StubStore store = _factory.Services.GetRequiredService<StubStore>();
        lock (store.Sync)
        {
            // The status is set to InReview directly in the store, under its lock.
            store.FindReport(sample.ReportId)!.Status = ReportStatus.InReview;
        }
        await using BunitContext reviewer = _factory.PageContext("referee");
        var reviewPage = Open(reviewer, sample);
        await reviewPage.FindAll("button").First(b => b.TextContent.Contains("Close")).ClickAsync(new());
        // After closing, the disabled status button shows Closed.
        reviewPage.WaitForAssertion(() => Assert.Contains("Closed", reviewPage.Find("button[disabled]").TextContent));
        Assert.Equal(ReportStatus.Closed, (await _factory.Send("referee", new GetReportByIdQuery { ReportId = sample.ReportId })).Data.State.Status);
    }

    [Fact]
    public async Task An_overdue_report_with_AutoSubmit_is_submitted()
    {
        // Due yesterday, with AutoSubmit set.
        SampleReport sample = _factory.CreateReport(dueInDays: -1, autoSubmit: true);

        // No submit command is sent; reading the report already gives Submitted.
        var loaded = await _factory.Send("home", new GetReportByIdQuery { ReportId = sample.ReportId });

        Assert.Equal(ReportStatus.Submitted, loaded.Data.State.Status);
    }
}
