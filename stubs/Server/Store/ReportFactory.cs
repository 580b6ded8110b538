// Stand-in for the backend: making a report from a snapshot for a match, used by the create
// command and by automation runs (the caller adds the report to StubStore.Reports under Sync),
// and the data shares added to an automation or a report.
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Models;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Application.Features.Models;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Core.Enums;

namespace Welvevex.Matchreporting.Stubs.Server.Store;

public static class ReportFactory
{
    /// <summary>
    /// A new report in progress with a copy of the snapshot's form, the options, and copies of the
    /// access entries and data shares; fails when no due date follows from the options.
    /// </summary>
    public static IResult<ReportEntity> Create(StoredSnapshot snapshot, MatchModel match, string title, string? description,
        string? prefix, ReportOptions options, IEnumerable<AccessEntry>? accessList = null,
        IEnumerable<DataShareModel>? dataShares = null, Guid? automationId = null)
    {
        IResult<DateTime> dueDate = DueDate(match, options);
        if (!dueDate.Succeeded)
        {
            return Result<ReportEntity>.Fail(dueDate.Messages.ToArray());
        }
        ReportEntity report = new()
        {
            ReportId = Guid.NewGuid(),
            Title = string.IsNullOrWhiteSpace(title) ? snapshot.Title : title,
            Description = description,
            Prefix = prefix,
            MatchId = match.MatchId,
            TemplateId = snapshot.TemplateId,
            Version = snapshot.Version,
            SnapshotTitle = snapshot.Title,
            Form = snapshot.Form.DeepCopy(),
            Status = ReportStatus.InProgress,
            DueDateUTC = dueDate.Data,
            Options = options.Copy(),
            AccessList = (accessList ?? Enumerable.Empty<AccessEntry>())
                .Select(a => new AccessEntry { PersonId = a.PersonId, Role = a.Role, Access = a.Access, Description = a.Description }).ToList(),
            DataShares = (dataShares ?? Enumerable.Empty<DataShareModel>()).Select(Copy).ToList(),
            AutomationId = automationId,
            CreatedUTC = DateTime.UtcNow
        };
        return Result<ReportEntity>.Success(report);
    }

    /// <summary>
    /// The match's date plus SyncDueDateFromMatchWithOffset, or else FixedDueDateUTC; fails when
    /// the offset is used on a match without a date, or when neither is set.
    /// </summary>
    public static IResult<DateTime> DueDate(MatchModel? match, ReportOptions options)
    {
        if (options.SyncDueDateFromMatchWithOffset is TimeSpan offset)
        {
            return match?.DateUTC is DateTime date
                ? Result<DateTime>.Success(DateTime.SpecifyKind(date, DateTimeKind.Utc) + offset)
                : Result<DateTime>.Fail("A due date by offset needs a match with a date.");
        }
        return options.FixedDueDateUTC is DateTime fixedDate
            ? Result<DateTime>.Success(DateTime.SpecifyKind(fixedDate, DateTimeKind.Utc))
            : Result<DateTime>.Fail("Set an offset from the match or a fixed due date.");
    }

    /// <summary>
    /// A data share for the shares of an automation or a report with the given form: the source
    /// question must be in the source snapshot, the question (when set) in the form, and the same
    /// share must not be there yet.
    /// </summary>
    public static IResult<DataShareModel> NewDataShare(StoredSnapshot? source, FormModel? form, IEnumerable<DataShareModel> shares,
        Guid? questionId, Guid sourceTemplateId, int sourceVersion, Guid sourceQuestionId)
    {
        QuestionModel? sourceQuestion = source?.Form.Sections.SelectMany(s => s.Questions).FirstOrDefault(q => q.QuestionId == sourceQuestionId);
        if (sourceQuestion is null)
        {
            return Result<DataShareModel>.Fail("The source question is not in the source snapshot.");
        }
        QuestionModel? question = form?.Sections.SelectMany(s => s.Questions).FirstOrDefault(q => q.QuestionId == questionId);
        if (questionId is not null && question is null)
        {
            return Result<DataShareModel>.Fail("The question is not in the form it is shared to.");
        }
        if (shares.Any(s => SameShare(s, questionId, sourceTemplateId, sourceVersion, sourceQuestionId)))
        {
            return Result<DataShareModel>.Fail("This data share exists already.");
        }
        return Result<DataShareModel>.Success(new DataShareModel
        {
            QuestionId = questionId,
            SourceTemplateId = sourceTemplateId,
            SourceVersion = sourceVersion,
            SourceQuestionId = sourceQuestionId,
            SourceSnapshotTitle = source!.Title,
            SourceQuestionText = sourceQuestion.Text,
            QuestionText = question?.Text
        });
    }

    public static bool SameShare(DataShareModel share, Guid? questionId, Guid sourceTemplateId, int sourceVersion, Guid sourceQuestionId)
        => share.QuestionId == questionId && share.SourceTemplateId == sourceTemplateId
           && share.SourceVersion == sourceVersion && share.SourceQuestionId == sourceQuestionId;

    private static DataShareModel Copy(DataShareModel share) => new()
    {
        QuestionId = share.QuestionId,
        SourceTemplateId = share.SourceTemplateId,
        SourceVersion = share.SourceVersion,
        SourceQuestionId = share.SourceQuestionId,
        SourceSnapshotTitle = share.SourceSnapshotTitle,
        SourceQuestionText = share.SourceQuestionText,
        QuestionText = share.QuestionText
    };
}
