using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Application.Features.Reporting.Models.Answers;

namespace Welvevex.Matchreporting.Application.Features.Reporting.Models;

/// <summary>One row of answers to a question: one answer per field, in field order.</summary>
public class AnswerRowModel
{
    public AnswerRowModel() { }

    public AnswerRowModel(AnswerModel[] fields) { Fields = fields.ToList(); }

    public List<AnswerModel> Fields { get; set; } = new();

    /// <summary>Stores value in the answer of fieldId; a field the row has no answer for is skipped.</summary>
    public void Apply(Guid fieldId, object? value) => Fields.FirstOrDefault(p => p.FieldId == fieldId)?.SetValue(value);

    /// <summary>The value of fieldId's answer, or null when the row has none.</summary>
    public object? Retrieve(Guid fieldId) => Fields.FirstOrDefault(p => p.FieldId == fieldId)?.GetValue();

    public AnswerRowModel DeepCopy() => TemplateJson.Copy(this);
}
