// Stand-in for the backend: making a report from a snapshot for a match, used by the create
// command and by automation runs. The caller adds the report to StubStore.Reports under Sync.
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Models;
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
