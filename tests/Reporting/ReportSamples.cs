/*
 * Builds a fixed report fixture for the reporting tests. SampleReport holds the IDs of one simple
 * question, with a field of each kind, and one table question. Form() turns those IDs into a form
 * model that carries one validation rule and one invisibility rule. CreateReport wraps that form
 * in a version 1 snapshot and has ReportFactory build a report on the T1 against T2 match in the
 * stub store, with three access entries. It then adds the report to the store and records its ID
 * on the sample, so tests can reach the report, its questions and its fields through the sample's
 * properties.
 */
using Microsoft.Extensions.DependencyInjection;
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Models;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Fields;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Predicates;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Rules;
using Welvevex.Matchreporting.Core.Enums;
using Welvevex.Matchreporting.Forms.FieldSets;
using Welvevex.Matchreporting.Stubs.Server.Store;
using Welvevex.Matchreporting.Tests.Helpers;

namespace Welvevex.Matchreporting.Tests.Reporting;

/// <summary>
/// A report on a match of T1 against T2 (the user "home" may edit it, "away" read it, the referee
/// person P1 review it) with a simple question of every field type and a table question of 1 to
/// 2 rows.
/// </summary>
public class SampleReport
{
    /// <summary>
    /// Stays Guid.Empty until CreateReport copies in the ID of the stored report.
    /// </summary>
    public Guid ReportId { get; set; }
    /// <summary>
    /// Each ID is drawn once per instance, so every Form() call on the same sample uses the same
    /// question and field IDs, and answers built from these properties match the stored form.
    /// </summary>
    public Guid Simple { get; } = Guid.NewGuid();
    public Guid Table { get; } = Guid.NewGuid();
    public Guid Text { get; } = Guid.NewGuid();
    public Guid Count { get; } = Guid.NewGuid();
    public Guid Amount { get; } = Guid.NewGuid();
    public Guid Date { get; } = Guid.NewGuid();
    public Guid Time { get; } = Guid.NewGuid();
    public Guid Check { get; } = Guid.NewGuid();
    public Guid Select { get; } = Guid.NewGuid();
    public Guid Radio { get; } = Guid.NewGuid();
    public Guid File { get; } = Guid.NewGuid();
    public Guid Player { get; } = Guid.NewGuid();

    /// <summary>
    /// Builds a new model on every call; only the section IDs differ between calls, because they
    /// are drawn inside this method.
    /// </summary>
    public FormModel Form() => new()
    {
        Sections =
        {
            new SectionModel
            {
                SectionId = Guid.NewGuid(), Title = "Ground",
                Questions =
                {
                    new QuestionModel
                    {
                        QuestionId = Simple, Text = "The pitch",
                        Fields =
                        {
                            new TextFieldModel { FieldId = Text, Label = "Remark", Rows = 1, DefaultValue = "none" },
                            new IntFieldModel { FieldId = Count, Label = "Count", Step = 1 },
                            new DecimalFieldModel { FieldId = Amount, Label = "Length", Step = 0.5m },
                            new DateFieldModel { FieldId = Date, Label = "Date" },
                            new TimeFieldModel { FieldId = Time, Label = "Kick-off" },
                            new CheckboxFieldModel { FieldId = Check, Label = "Wet", DefaultValue = false },
                            new SelectFieldModel { FieldId = Select, Label = "Weather", SelectMultiple = true, Options = { new() { Value = "sun", Text = "Sun" }, new() { Value = "rain", Text = "Rain" } } },
                            new RadioFieldModel { FieldId = Radio, Label = "Grade", Options = { new() { Value = "a", Text = "A" }, new() { Value = "b", Text = "B" } } },
                            new FileFieldModel { FieldId = File, Label = "Photos", MaxAllowedFiles = 2, MaxAllowedFileSize = 1000 }
                        },
                        ValidationRules =
                        {
                            new ValidationRuleModel
                            {
                                // Valid when Count is empty or at most 5, inclusive. For example,
                                // Count 6 fails both branches and puts "At most five" on Count,
                                // while Count 5 or no answer passes.
                                ErrorMessage = "At most five", InvalidFields = { Count },
                                ValidWhen = new AnyModel { Predicates = { new NotModel { Predicate = new NonEmptyModel { FieldId = Count } }, new LesserThanValueModel { FieldId = Count, Value = 5, Inclusive = true } } }
                            }
                        },
                        InvisibilityRules = { new InvisibilityRuleModel { InvisibleFields = { Text }, InvisibleWhen = new EqualsValueModel { FieldId = Check, Value = true } } }
                    }
                }
            },
            new SectionModel
            {
                SectionId = Guid.NewGuid(), Title = "People", FieldSet = new TableFieldSet { MinRows = 1, MaxRows = 2 },
                Questions = { new QuestionModel { QuestionId = Table, Text = "The players", Fields = { new TextFieldModel { FieldId = Player, Label = "Player", Rows = 1 } } } }
            }
        }
    };
}

public static class ReportSamples
{
    /// <summary>Makes the sample report through ReportFactory and stores it; dueInDays below zero makes it overdue.</summary>
    public static SampleReport CreateReport(this StandInFactory factory, int dueInDays = 7, bool autoSubmit = false)
    {
        // Reads the store the factory's services hold, the same one the tests inspect.
        StubStore store = factory.Services.GetRequiredService<StubStore>();
        SampleReport sample = new();
        // Holding Sync keeps the match lookup and the Reports.Add together against other code that
        // locks the same object.
        lock (store.Sync)
        {
            // First throws InvalidOperationException if the store has no T1 against T2 match.
            MatchdataMatch match = store.Matches.First(m => m.Match.HomeTeam.Id == "T1" && m.Match.AwayTeam.Id == "T2");
            // A fresh TemplateId makes each sample report's snapshot distinct from any template in
            // the store.
            StoredSnapshot snapshot = new() { TemplateId = Guid.NewGuid(), Version = 1, Title = "Pitch report", Form = sample.Form() };
            // Publishing 30 days before the due date keeps the default 7-day report inside its
            // publish window. The entries give the Home role Write, the Away role Read and person
            // 1 Full.
            ReportEntity report = ReportFactory.Create(snapshot, match.Match, "Pitch report", "Before kick-off", null,
                new ReportOptions { PublishDaysBeforeDueDate = 30, FixedDueDateUTC = DateTime.UtcNow.AddDays(dueInDays), AutoSubmit = autoSubmit },
                new[]
                {
                    new AccessEntry { Role = MatchRole.Home, Access = AccessPolicy.Write },
                    new AccessEntry { Role = MatchRole.Away, Access = AccessPolicy.Read },
                    new AccessEntry { PersonId = 1, Access = AccessPolicy.Full }
                }).Data;
            // The report is added while the lock is still held, so no other holder of Sync sees
            // the store between lookup and insert.
            store.Reports.Add(report);
            sample.ReportId = report.ReportId;
            return sample;
        }
    }
}
