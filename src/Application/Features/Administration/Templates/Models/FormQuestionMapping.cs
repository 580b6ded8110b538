/*
 * Turns a template section's questions into the runtime Question and Field objects of the forms
 * library. ToFormQuestions maps each question with the section's field set. ToFormQuestion builds
 * one question from a deep copy of the model. ToFormField picks the runtime field type from the
 * model's type, then sets the members every field shares.
 */
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Fields;
using Welvevex.Matchreporting.Forms;
using Welvevex.Matchreporting.Forms.Fields;
using Welvevex.Matchreporting.Forms.FieldSets;

namespace Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;

/// <summary>
/// The one mapping from a template question to the runtime question reporters answer. The result
/// shares nothing with the template: its rules are copies.
/// </summary>
public static class FormQuestionMapping
{
    /// <summary>The section's questions, each laid out by the section's field set.</summary>
    public static List<Question> ToFormQuestions(this SectionModel section)
        => section.Questions.Select(q => q.ToFormQuestion(section.FieldSet)).ToList();

    public static Question ToFormQuestion(this QuestionModel question, FieldSet? fieldSet)
    {
        // Every property, the rule lists included, is read from this copy rather than from the
        // template's question; the rule lists are assigned by reference.
        QuestionModel copy = question.DeepCopy();
        // A null fieldSet gives a new SimpleFieldSet. Otherwise, the section's field set goes
        // through TemplateJson.Copy once for each question.
        return new Question
        {
            QuestionId = copy.QuestionId,
            Text = copy.Text,
            Description = copy.Description,
            EnableTeamRatingReview = copy.EnableTeamRatingReview,
            ShowNPreviousAnswers = copy.ShowNPreviousAnswers,
            PreviousAnswersTarget = copy.PreviousAnswersTarget,
            Fields = copy.Fields.Select(ToFormField).ToList(),
            FieldSet = fieldSet is null ? new SimpleFieldSet() : TemplateJson.Copy(fieldSet),
            ValidationRules = copy.ValidationRules,
            InvisibilityRules = copy.InvisibilityRules
        };
    }

    public static Field ToFormField(this FieldModel field)
    {
        // The arm is picked by the model's runtime type, and any other FieldModel subtype throws
        // NotSupportedException with its type name. Select and file lists are rebuilt with ToList,
        // and options go through ToFieldOption, so each field holds new lists.
        Field result = field switch
        {
            TextFieldModel text => new TextField { DefaultValue = text.DefaultValue, Mask = text.Mask, Rows = text.Rows },
            IntFieldModel number => new IntField { DefaultValue = number.DefaultValue, Step = number.Step, MinValue = number.MinValue, MaxValue = number.MaxValue },
            DecimalFieldModel number => new DecimalField { DefaultValue = number.DefaultValue, Step = number.Step, MinValue = number.MinValue, MaxValue = number.MaxValue },
            DateFieldModel date => new DateField { DefaultValue = date.DefaultValue },
            TimeFieldModel time => new TimeField { DefaultValue = time.DefaultValue },
            CheckboxFieldModel checkbox => new CheckboxField { DefaultValue = checkbox.DefaultValue, EnableUnidentifiedState = checkbox.EnableUnidentifiedState },
            SelectFieldModel select => new SelectField { DefaultValues = select.DefaultValues.ToList(), Options = select.Options.Select(ToFieldOption).ToList(), SelectMultiple = select.SelectMultiple },
            RadioFieldModel radio => new RadioField { DefaultValue = radio.DefaultValue, Options = radio.Options.Select(ToFieldOption).ToList() },
            FileFieldModel file => new FileField
            {
                AllowedMimeTypes = file.AllowedMimeTypes.ToList(),
                MaxAllowedFiles = file.MaxAllowedFiles,
                MaxAllowedFileSize = file.MaxAllowedFileSize,
                MaxAllowedFileSizeVideos = file.MaxAllowedFileSizeVideos
            },
            _ => throw new NotSupportedException($"No form field for {field.GetType().Name}.")
        };
        // The members every field has are set once here, after the switch, so each arm copies only
        // its own type's members.
        result.FieldId = field.FieldId;
        result.Label = field.Label;
        result.Placeholder = field.Placeholder;
        return result;
    }

    /// <summary>
    /// Builds a new FieldOption from Value, Text and Color, one for each template option.
    /// </summary>
    private static FieldOption ToFieldOption(FieldOptionModel option) => new() { Value = option.Value, Text = option.Text, Color = option.Color };
}
