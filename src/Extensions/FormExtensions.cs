/*
 * Builds blank answer models from form definitions. A question becomes one answer row that holds
 * one answer per field, in field order. Each field is mapped by its concrete type to the matching
 * answer model, seeded with that field's default, and CreateAnswerRow calls CreateAnswer once for
 * each field.
 */
using Welvevex.Matchreporting.Application.Features.Reporting.Models;
using Welvevex.Matchreporting.Application.Features.Reporting.Models.Answers;
using Welvevex.Matchreporting.Forms;
using Welvevex.Matchreporting.Forms.Fields;

namespace Welvevex.Matchreporting.Client.Extensions
{
    public static class FormExtensions
    {
        public static AnswerRowModel CreateAnswerRow(this Question question)
        {
            // ToArray maps every field immediately, so a field of an unsupported type throws here
            // when the row is created rather than later when it is read.
            var answers = question.Fields.Select(p => p.CreateAnswer()).ToArray();
            return new AnswerRowModel(answers);
        }

        public static AnswerModel CreateAnswer(this Field field)
        {
            // A select field passes its set of DefaultValues rather than a single value. A file
            // field has no default, so it starts with an empty descriptor list. Any other field
            // type throws NotImplementedException, with a message naming the field's label and
            // runtime type.
            return field switch
            {
                TextField textField => new TextAnswerModel(field.FieldId, textField.DefaultValue),
                IntField intField => new IntAnswerModel(field.FieldId, intField.DefaultValue),
                DecimalField decimalField => new DecimalAnswerModel(field.FieldId, decimalField.DefaultValue),
                DateField dateField => new DateAnswerModel(field.FieldId, dateField.DefaultValue),
                TimeField timeField => new TimeAnswerModel(field.FieldId, timeField.DefaultValue),
                CheckboxField checkboxField => new CheckboxAnswerModel(field.FieldId, checkboxField.DefaultValue),
                SelectField selectField => new SelectAnswerModel(field.FieldId, selectField.DefaultValues),
                RadioField radioField => new RadioAnswerModel(field.FieldId, radioField.DefaultValue),
                FileField fileField => new FileAnswerModel(field.FieldId, new List<FileDescriptorModel>()),
                _ => throw new NotImplementedException($"{field.Label} with type {field.GetType().Name} not found.")
            };
        }
    }
}
