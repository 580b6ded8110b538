// Stand-in for the backend: a report's answers, per question a list of rows, and the rules over
// them (the runtime questions, validity, automatic submission, the move to another snapshot). Read
// and change under StubStore.Sync.
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Application.Features.Reporting.Models;
using Welvevex.Matchreporting.Application.Features.Reporting.Models.Answers;
using Welvevex.Matchreporting.Client.Extensions;
using Welvevex.Matchreporting.Core.Enums;
using Welvevex.Matchreporting.Forms;
using Welvevex.Matchreporting.Forms.Extensions;
using Welvevex.Matchreporting.Forms.FieldSets;

namespace Welvevex.Matchreporting.Stubs.Server.Store;

public partial class ReportEntity
{
    /// <summary>The saved rows per QuestionId, in the order they were added.</summary>
    public Dictionary<Guid, List<AnswerEntity>> Answers { get; } = new();

    /// <summary>The report's questions as reporters answer them, by section.</summary>
    public IEnumerable<(SectionModel Section, List<Question> Questions)> FormSections()
        => Form.Sections.Select(section => (section, section.ToFormQuestions()));

    public Question? FindQuestion(Guid questionId)
        => FormSections().SelectMany(s => s.Questions).FirstOrDefault(q => q.QuestionId == questionId);

    public List<AnswerEntity> AnswersOf(Guid questionId)
    {
        if (!Answers.TryGetValue(questionId, out List<AnswerEntity>? rows))
        {
            rows = new List<AnswerEntity>();
            Answers[questionId] = rows;
        }
        return rows;
    }

    /// <summary>
    /// The row the question takes from the answers: its defaults, with the value of every answer
    /// whose field the question has with the same answer type.
    /// </summary>
    public static AnswerRowModel RowFor(Question question, IEnumerable<AnswerModel> answers)
    {
        AnswerRowModel row = question.CreateAnswerRow();
        foreach (AnswerModel answer in answers)
        {
            if (row.Fields.FirstOrDefault(f => f.FieldId == answer.FieldId) is AnswerModel field && field.GetType() == answer.GetType())
            {
                field.SetValue(answer.GetValue());
            }
        }
        return row;
    }

    /// <summary>
    /// Moves the report to the snapshot's form. The rows of questions it no longer has are deleted;
    /// every other row keeps the values its question still takes (RowFor) and is deleted when it
    /// no longer passes the question's validation rules.
    /// </summary>
    public void MoveTo(StoredSnapshot snapshot)
    {
        TemplateId = snapshot.TemplateId;
        Version = snapshot.Version;
        SnapshotTitle = snapshot.Title;
        Form = snapshot.Form.DeepCopy();
        foreach (Guid questionId in Answers.Keys.ToList())
        {
            if (FindQuestion(questionId) is not { } question)
            {
                Answers.Remove(questionId);
                continue;
            }
            Answers[questionId].ForEach(a => a.Row = RowFor(question, a.Row.Fields));
            Answers[questionId].RemoveAll(a => !question.IsValid(a.Row));
        }
    }

    /// <summary>
    /// Every question's rows pass its validation rules: the saved rows, or for a simple question
    /// with none the row of defaults it shows; a table question has at least MinRows rows.
    /// </summary>
    public bool IsValid() => FormSections().SelectMany(s => s.Questions).All(question =>
    {
        List<AnswerRowModel> rows = AnswersOf(question.QuestionId).Select(a => a.Row).ToList();
        if (rows.Count == 0 && question.FieldSet is SimpleFieldSet)
        {
            rows.Add(question.CreateAnswerRow());
        }
        bool enoughRows = question.FieldSet is not TableFieldSet table || rows.Count >= (table.MinRows ?? 0);
        return enoughRows && rows.All(question.IsValid);
    });

    public ReportStateModel State() => new() { Status = Status, IsValid = IsValid() };

    /// <summary>With AutoSubmit, a report still in progress is submitted once its due date has passed.</summary>
    public void AutoSubmitIfDue(DateTime nowUtc)
    {
        if (Options.AutoSubmit && Status == ReportStatus.InProgress && nowUtc > DueDateUTC)
        {
            Status = ReportStatus.Submitted;
        }
    }
}

public class AnswerEntity
{
    public Guid AnswerId { get; set; }

    public AnswerRowModel Row { get; set; } = new();
}
