/*
 * Builds template-creation commands for the tests and saves them through the factory. Rich fills
 * two sections with one model of each field type and with validation and invisibility rules that
 * nest All, Any and Not over DateTime, TimeSpan, list, decimal, int, bool and pattern values.
 * Goals gives a single int field with one less-than rule. CreateAsync sends either command as
 * "admin" and returns the new id. Each call draws fresh Guids, so two commands never share ids.
 * The rules point at fields through the FieldId of the field objects built earlier in the same
 * method, so the fields must exist before the rules.
 */
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Commands;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Fields;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Predicates;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Rules;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Tests.Helpers;

namespace Welvevex.Matchreporting.Tests.Templates;

/// <summary>Templates the tests make: two sections, every field type, nested predicates of every value type.</summary>
public static class TemplateSamples
{
    public static CreateOrEditTemplateCommand Rich(string title)
    {
        TextFieldModel text = new() { FieldId = Guid.NewGuid(), Label = "Comment", Rows = 3, Mask = "^[a-z ]*$" };
        IntFieldModel count = new() { FieldId = Guid.NewGuid(), Label = "Count", Step = 1, MinValue = 0, MaxValue = 10, DefaultValue = 2 };
        DecimalFieldModel length = new() { FieldId = Guid.NewGuid(), Label = "Length", Step = 0.5m, DefaultValue = 1.5m };
        DateFieldModel date = new() { FieldId = Guid.NewGuid(), Label = "Date", DefaultValue = new DateTime(2024, 5, 1) };
        TimeFieldModel time = new() { FieldId = Guid.NewGuid(), Label = "Kick-off", DefaultValue = new TimeSpan(15, 30, 0) };
        CheckboxFieldModel done = new() { FieldId = Guid.NewGuid(), Label = "Done", EnableUnidentifiedState = true };
        // Only the first option sets a Color, and the single default value "sun" is one of the
        // option values.
        SelectFieldModel select = new() { FieldId = Guid.NewGuid(), Label = "Weather", SelectMultiple = true, Options = { new() { Value = "sun", Text = "Sun", Color = "#ffff00" }, new() { Value = "rain", Text = "Rain" } }, DefaultValues = { "sun" } };
        RadioFieldModel radio = new() { FieldId = Guid.NewGuid(), Label = "Grade", Options = { new() { Value = "a", Text = "A" } }, DefaultValue = "a" };
        // Files and videos get separate size limits, and only image MIME types are listed.
        FileFieldModel file = new() { FieldId = Guid.NewGuid(), Label = "Photos", MaxAllowedFiles = 3, MaxAllowedFileSize = 10496000, MaxAllowedFileSizeVideos = 104960000, AllowedMimeTypes = { "image/*" } };
        QuestionModel first = new()
        {
            QuestionId = Guid.NewGuid(), Text = "The pitch", ShowNPreviousAnswers = 2, EnableTeamRatingReview = true,
            Fields = { text, count, length, date, time },
            ValidationRules =
            {
                new ValidationRuleModel
                {
                    // The rule passes only when count is non-empty, count is above 1 with
                    // Inclusive set, and length is below 9.75. It reads a second field, yet only
                    // count is marked invalid. With the defaults 2 and 1.5, all three predicates
                    // hold.
                    ErrorMessage = "Count out of range", InvalidFields = { count.FieldId },
                    ValidWhen = new AllModel { Predicates = { new NonEmptyModel { FieldId = count.FieldId }, new GreaterThanValueModel { FieldId = count.FieldId, Value = 1, Inclusive = true }, new LesserThanValueModel { FieldId = length.FieldId, Value = 9.75m } } }
                }
            },
            InvisibilityRules =
            {
                new InvisibilityRuleModel
                {
                    // Text is hidden when any of the four holds: the date differs from its
                    // default, the time equals its default, the text equals a list mixing a string
                    // and an int, or the text matches the pattern.
                    InvisibleFields = { text.FieldId },
                    InvisibleWhen = new AnyModel { Predicates = { new NotModel { Predicate = new EqualsValueModel { FieldId = date.FieldId, Value = new DateTime(2024, 5, 1) } }, new EqualsValueModel { FieldId = time.FieldId, Value = new TimeSpan(15, 30, 0) }, new EqualsValueModel { FieldId = text.FieldId, Value = new List<object> { "a", 2 } }, new RegularExpressionModel { FieldId = text.FieldId, Pattern = "^x" } } }
                }
            }
        };
        // This question has no invisibility rules. Its one validation rule compares the checkbox
        // to the bool true.
        QuestionModel second = new()
        {
            QuestionId = Guid.NewGuid(), Text = "The crowd", Fields = { done, select, radio, file },
            ValidationRules = { new ValidationRuleModel { ErrorMessage = "Tick it", InvalidFields = { done.FieldId }, ValidWhen = new EqualsValueModel { FieldId = done.FieldId, Value = true } } }
        };
        // Description and Prefix are set only in this sample, and each of the two sections holds
        // exactly one question.
        return new CreateOrEditTemplateCommand
        {
            Title = title, Description = "Two sections", Prefix = "PR",
            Form = new FormModel { Sections = { new SectionModel { SectionId = Guid.NewGuid(), Title = "Ground", Questions = { first } }, new SectionModel { SectionId = Guid.NewGuid(), Title = "People", Questions = { second } } } }
        };
    }

    /// <summary>One question with an int field "Goals" and the rule "Goals must be below 15" (Goals &lt; 15).</summary>
    public static CreateOrEditTemplateCommand Goals(string title)
    {
        // No min, max or default is set, so the rule's limit of 15 is the only bound.
        IntFieldModel goals = new() { FieldId = Guid.NewGuid(), Label = "Goals", Step = 1 };
        QuestionModel question = new()
        {
            QuestionId = Guid.NewGuid(), Text = "The score", Fields = { goals },
            ValidationRules = { new ValidationRuleModel { ErrorMessage = "Goals must be below 15", InvalidFields = { goals.FieldId }, ValidWhen = new LesserThanValueModel { FieldId = goals.FieldId, Value = 15 } } }
        };
        // Only Title and Form are set, so Description and Prefix keep their defaults.
        return new CreateOrEditTemplateCommand { Title = title, Form = new FormModel { Sections = { new SectionModel { SectionId = Guid.NewGuid(), Title = "Match", Questions = { question } } } } };
    }

    /// <summary>
    /// Extension on the factory, so tests call factory.CreateAsync(command).
    /// </summary>
    public static async Task<Guid> CreateAsync(this StandInFactory factory, CreateOrEditTemplateCommand command)
    {
        IResult<Guid> created = await factory.Send("admin", command);
        // On failure, the joined Messages become the assert text, which shows why the server
        // refused the command.
        Assert.True(created.Succeeded, string.Join(", ", created.Messages));
        return created.Data;
    }
}
