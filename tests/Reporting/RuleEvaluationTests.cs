/*
 * Checks predicate evaluation against a single fixed answer row. The row holds one answer per
 * field kind plus a text answer that is only a space. A theory pairs each predicate model with the
 * result Evaluate must give on that row, which covers how values of other types, lists and blank
 * text compare. A separate fact builds a Question with one validation rule and one invisibility
 * rule, and shows that hiding a field drops its rule from Validate and IsValid.
 */
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Predicates;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Rules;
using Welvevex.Matchreporting.Application.Features.Reporting.Models;
using Welvevex.Matchreporting.Application.Features.Reporting.Models.Answers;
using Welvevex.Matchreporting.Forms;
using Welvevex.Matchreporting.Forms.Extensions;
using Welvevex.Matchreporting.Forms.Fields;

namespace Welvevex.Matchreporting.Tests.Reporting;

/// <summary>Every predicate type evaluated on an answer row, and the question rules built on them.</summary>
public class RuleEvaluationTests
{
    /// <summary>
    /// Static IDs shared by the row and by the predicates that refer to it.
    /// </summary>
    private static readonly Guid Text = Guid.NewGuid(), Count = Guid.NewGuid(), Amount = Guid.NewGuid(), Date = Guid.NewGuid(),
        Time = Guid.NewGuid(), Check = Guid.NewGuid(), Select = Guid.NewGuid(), Empty = Guid.NewGuid();

    /// <summary>
    /// One row shared by every theory case, so the cases only read it. The fact below builds its
    /// own row because it changes answers with Apply.
    /// </summary>
    private static readonly AnswerRowModel Row = new(new AnswerModel[]
    {
        new TextAnswerModel(Text, "ann@example.org"), new IntAnswerModel(Count, 5), new DecimalAnswerModel(Amount, 2.5m),
        new DateAnswerModel(Date, new DateTime(2026, 5, 1)), new TimeAnswerModel(Time, new TimeSpan(15, 30, 0)),
        new CheckboxAnswerModel(Check, true), new SelectAnswerModel(Select, new[] { "sun", "rain" }), new TextAnswerModel(Empty, " ")
    });

    /// <summary>
    /// Per these cases, a blank text counts as empty, and the integer 5 equals 5m. A multi-select
    /// equals a list with the same values in any order, or a single value it contains. A scalar
    /// equals a list that contains it, and a two-value selection counts as greater than 1.
    /// </summary>
    public static TheoryData<PredicateModel, bool> Predicates => new()
    {
        { new TrueModel(), true },
        { new FalseModel(), false },
        { new AllModel { Predicates = { new TrueModel(), new FalseModel() } }, false },
        { new AnyModel { Predicates = { new FalseModel(), new TrueModel() } }, true },
        { new NotModel { Predicate = new TrueModel() }, false },
        { new NonEmptyModel { FieldId = Text }, true },
        { new NonEmptyModel { FieldId = Empty }, false },
        { new EqualsValueModel { FieldId = Count, Value = 5m }, true },
        { new EqualsValueModel { FieldId = Check, Value = true }, true },
        { new EqualsValueModel { FieldId = Time, Value = new TimeSpan(15, 30, 0) }, true },
        { new EqualsValueModel { FieldId = Empty, Value = " " }, false },
        { new EqualsValueModel { FieldId = Select, Value = new List<object> { "rain", "sun" } }, true },
        { new EqualsValueModel { FieldId = Select, Value = new List<object> { "sun" } }, false },
        { new EqualsValueModel { FieldId = Select, Value = "rain" }, true },
        { new EqualsValueModel { FieldId = Count, Value = new List<object> { 4, 5 } }, true },
        { new GreaterThanValueModel { FieldId = Count, Value = 5 }, false },
        { new GreaterThanValueModel { FieldId = Count, Value = 5, Inclusive = true }, true },
        { new GreaterThanValueModel { FieldId = Date, Value = new DateTime(2026, 4, 30) }, true },
        { new GreaterThanValueModel { FieldId = Select, Value = 1 }, true },
        { new GreaterThanValueModel { FieldId = Empty, Value = "a" }, false },
        { new LesserThanValueModel { FieldId = Amount, Value = 2.5m }, false },
        { new LesserThanValueModel { FieldId = Amount, Value = 2.5m, Inclusive = true }, true },
        { new LesserThanValueModel { FieldId = Count, Value = new List<object> { 9 } }, false },
        { new EmailModel { FieldId = Text }, true },
        { new PhoneModel { FieldId = Text }, false },
        { new PhoneModel { FieldId = Empty }, false },
        { new RegularExpressionModel { FieldId = Text, Pattern = "^ann@" }, true }
    };

    [Theory]
    [MemberData(nameof(Predicates))]
    public void A_predicate_holds_on_the_row_by_its_type(PredicateModel predicate, bool holds)
        => Assert.Equal(holds, predicate.Evaluate(Row));

    /// <summary>
    /// Count 5 breaks "at most four" while Check is false; once Check is true, Count is hidden and
    /// the same 5 no longer fails.
    /// </summary>
    [Fact]
    public void A_hidden_field_has_no_message_and_a_visible_one_shows_the_rule_it_breaks()
    {
        Question question = new()
        {
            Fields = { new IntField { FieldId = Count }, new CheckboxField { FieldId = Check } },
            ValidationRules = { new ValidationRuleModel { ErrorMessage = "At most four", InvalidFields = { Count }, ValidWhen = new LesserThanValueModel { FieldId = Count, Value = 4, Inclusive = true } } },
            InvisibilityRules = { new InvisibilityRuleModel { InvisibleFields = { Count }, InvisibleWhen = new EqualsValueModel { FieldId = Check, Value = true } } }
        };
        // This row is local because Apply changes it.
        AnswerRowModel row = new(new AnswerModel[] { new IntAnswerModel(Count, 5), new CheckboxAnswerModel(Check, false) });
        // Validate returns the messages of the rules that list Count among their invalid fields
        // and fail on the row.
        Assert.Equal(new[] { "At most four" }, question.Validate(Count, row));
        Assert.False(question.IsValid(row));

        // Switches the checkbox answer, which makes the invisibility rule hide Count.
        row.Apply(Check, true);

        Assert.False(question.IsFieldVisible(Count, row));
        // A hidden field yields no messages even though its value still breaks the rule.
        Assert.Empty(question.Validate(Count, row));
        Assert.True(question.IsValid(row));
    }
}
