// Stand-in for the backend: the report page's requests. Loading the report with its questions,
// data shares and the user's permissions, the answers per question and row, and the status
// changes (submit when every answer is valid, withdraw, close).
using MediatR;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Application.Features.Reporting.Commands;
using Welvevex.Matchreporting.Application.Features.Reporting.Models;
using Welvevex.Matchreporting.Application.Features.Reporting.Queries;
using Welvevex.Matchreporting.Application.Wrapper;
using IResult = Welvevex.Matchreporting.Application.Wrapper.IResult;
using Welvevex.Matchreporting.Core.Enums;
using Welvevex.Matchreporting.Forms;
using Welvevex.Matchreporting.Forms.Extensions;
using Welvevex.Matchreporting.Forms.FieldSets;
using Welvevex.Matchreporting.Stubs.Server.Identity;
using Welvevex.Matchreporting.Stubs.Server.Store;

namespace Welvevex.Matchreporting.Stubs.Server.Handlers.Reporting;

/// <summary>Finding a report for the current user, with its automatic submission applied first.</summary>
public abstract class ReportHandlerBase
{
    protected readonly StubStore Store;
    protected readonly StandInUser User;

    protected ReportHandlerBase(StubStore store, StandInUser user)
    {
        Store = store;
        User = user;
    }

    /// <summary>The report when the user reaches level on it, else null and the message why.</summary>
    protected ReportEntity? Find(Guid reportId, AccessPolicy level, out string message)
    {
        ReportEntity? report = Store.FindReport(reportId);
        message = $"Report {reportId} was not found.";
        if (report is null || ReportAccess.Level(Store, report, User) < AccessPolicy.Read)
        {
            return null;
        }
        report.AutoSubmitIfDue(DateTime.UtcNow);
        if (ReportAccess.Level(Store, report, User) < level)
        {
            message = "You may not change this report.";
            return null;
        }
        return report;
    }

    /// <summary>
    /// The report the user may answer and its question, else null and the message why: an editor
    /// answers a report in progress, a reviewer also a submitted or reviewed one.
    /// </summary>
    protected (ReportEntity Report, Question Question)? FindAnswerable(Guid reportId, Guid questionId, out string message)
    {
        ReportEntity? report = Find(reportId, AccessPolicy.Write, out message);
        Question? question = report?.FindQuestion(questionId);
        if (report is not null && question is null)
        {
            message = $"Question {questionId} was not found.";
        }
        else if (report is not null && report.Status != ReportStatus.InProgress
                 && !(report.Status is ReportStatus.Submitted or ReportStatus.InReview && ReportAccess.Permissions(Store, report, User).CanReview))
        {
            message = "Only a report in progress can be answered.";
            return null;
        }
        return report is null || question is null ? null : (report, question);
    }

    /// <summary>The report of the same match made from the share's source template and version.</summary>
    protected ReportEntity? SourceOf(ReportEntity report, Application.Features.Administration.Reports.Models.DataShareModel share)
        => Store.Reports.FirstOrDefault(r => r.MatchId == report.MatchId && r.TemplateId == share.SourceTemplateId && r.Version == share.SourceVersion && r.ReportId != report.ReportId);
}

public class GetReportByIdHandler : ReportHandlerBase, IRequestHandler<GetReportByIdQuery, IResult<GetReportByIdResponse>>
{
    public GetReportByIdHandler(StubStore store, StandInUser user) : base(store, user) { }

    public Task<IResult<GetReportByIdResponse>> Handle(GetReportByIdQuery request, CancellationToken cancellationToken)
    {
        lock (Store.Sync)
        {
            ReportEntity? report = Find(request.ReportId, AccessPolicy.Read, out string message);
            if (report is null)
            {
                return Task.FromResult<IResult<GetReportByIdResponse>>(Result<GetReportByIdResponse>.Fail(message));
            }
            MatchdataMatch? match = Store.FindMatch(report.MatchId);
            GetReportByIdResponse response = new()
            {
                ReportId = report.ReportId,
                Title = report.Title,
                Description = report.Description,
                DueDateUTC = report.DueDateUTC,
                Match = match?.Match!,
                Personnel = match?.Personnel.ToList() ?? new(),
                State = report.State(),
                Permissions = ReportAccess.Permissions(Store, report, User),
                Sections = report.FormSections().Select(section => new ReportSectionResponse
                {
                    Title = section.Section.Title,
                    Description = section.Section.Description,
                    Questions = section.Questions.Select(question => new ReportQuestionResponse
                    {
                        Question = question,
                        DataShares = DataShares(report, question.QuestionId)
                    }).ToList()
                }).ToList()
            };
            return Task.FromResult<IResult<GetReportByIdResponse>>(Result<GetReportByIdResponse>.Success(response));
        }
    }

    private List<ReportDataShareModel> DataShares(ReportEntity report, Guid questionId)
        => report.DataShares
            .Where(share => share.QuestionId == questionId)
            .Select(share => (Source: SourceOf(report, share), share.SourceQuestionId))
            .Select(s => (s.Source, Question: s.Source?.FindQuestion(s.SourceQuestionId)))
            .Where(s => s.Question is not null)
            .Select(s => new ReportDataShareModel { SharedReportId = s.Source!.ReportId, SharedReportTitle = s.Source.Title, SharedQuestion = s.Question! })
            .ToList();
}

/// <summary>
/// The saved rows of a question. A user who may read a report also reads the questions other
/// reports of the same match share into it.
/// </summary>
public class GetQuestionAnswersByIdHandler : ReportHandlerBase, IRequestHandler<GetQuestionAnswersByIdQuery, IResult<QuestionAnswersResponse>>
{
    public GetQuestionAnswersByIdHandler(StubStore store, StandInUser user) : base(store, user) { }

    public Task<IResult<QuestionAnswersResponse>> Handle(GetQuestionAnswersByIdQuery request, CancellationToken cancellationToken)
    {
        lock (Store.Sync)
        {
            ReportEntity? report = Store.FindReport(request.ReportId);
            if (report is null || !(ReportAccess.Level(Store, report, User) >= AccessPolicy.Read || IsSharedToReader(report, request.QuestionId)))
            {
                return Task.FromResult<IResult<QuestionAnswersResponse>>(Result<QuestionAnswersResponse>.Fail($"Report {request.ReportId} was not found."));
            }
            QuestionAnswersResponse response = new()
            {
                Rows = report.AnswersOf(request.QuestionId)
                    .Select(a => new AnswerResponseItem { AnswerId = a.AnswerId, Data = a.Row.DeepCopy() }).ToList()
            };
            return Task.FromResult<IResult<QuestionAnswersResponse>>(Result<QuestionAnswersResponse>.Success(response));
        }
    }

    private bool IsSharedToReader(ReportEntity source, Guid questionId)
        => Store.Reports.Any(r => r.MatchId == source.MatchId
                                  && r.DataShares.Any(s => s.SourceQuestionId == questionId && SourceOf(r, s) == source)
                                  && ReportAccess.Level(Store, r, User) >= AccessPolicy.Read);
}

/// <summary>
/// Adds a row (AnswerId null) or replaces one, in a report the user may answer. The row
/// is rebuilt from the question's fields, must pass its validation rules, and a simple question
/// has one row, a table question at most MaxRows.
/// </summary>
public class AddOrEditAnswerHandler : ReportHandlerBase, IRequestHandler<AddOrEditAnswerCommand, IResult<AnswerResponseItem>>
{
    public AddOrEditAnswerHandler(StubStore store, StandInUser user) : base(store, user) { }

    public Task<IResult<AnswerResponseItem>> Handle(AddOrEditAnswerCommand request, CancellationToken cancellationToken)
        => Task.FromResult(Save(request));

    private IResult<AnswerResponseItem> Save(AddOrEditAnswerCommand request)
    {
        lock (Store.Sync)
        {
            if (FindAnswerable(request.ReportId, request.QuestionId, out string message) is not ({ } report, { } question))
            {
                return Result<AnswerResponseItem>.Fail(message);
            }
            AnswerRowModel row = ReportEntity.RowFor(question, request.Answer?.Fields ?? new());
            string[] errors = question.Fields.SelectMany(f => question.Validate(f.FieldId, row)).Distinct().ToArray();
            if (errors.Length > 0)
            {
                return Result<AnswerResponseItem>.Fail(errors);
            }
            List<AnswerEntity> rows = report.AnswersOf(question.QuestionId);
            AnswerEntity? entity;
            if (request.AnswerId is Guid answerId)
            {
                entity = rows.FirstOrDefault(a => a.AnswerId == answerId);
                if (entity is null)
                {
                    return Result<AnswerResponseItem>.Fail($"Answer {answerId} was not found.");
                }
            }
            else
            {
                int maxRows = question.FieldSet is TableFieldSet table ? table.MaxRows ?? int.MaxValue : 1;
                if (rows.Count >= maxRows)
                {
                    return Result<AnswerResponseItem>.Fail($"The question takes at most {maxRows} rows.");
                }
                entity = new AnswerEntity { AnswerId = Guid.NewGuid() };
                rows.Add(entity);
            }
            entity.Row = row;
            return Result<AnswerResponseItem>.Success(new AnswerResponseItem { AnswerId = entity.AnswerId, Data = row.DeepCopy() });
        }
    }
}

/// <summary>
/// Deletes a row of a report the user may answer. A table's MinRows holds for submitting the
/// report (IsValid), not here: a row is replaced by deleting it and adding another.
/// </summary>
public class DeleteAnswerHandler : ReportHandlerBase, IRequestHandler<DeleteAnswerCommand, IResult>
{
    public DeleteAnswerHandler(StubStore store, StandInUser user) : base(store, user) { }

    public Task<IResult> Handle(DeleteAnswerCommand request, CancellationToken cancellationToken)
        => Task.FromResult(Delete(request));

    private IResult Delete(DeleteAnswerCommand request)
    {
        lock (Store.Sync)
        {
            if (FindAnswerable(request.ReportId, request.QuestionId, out string message) is not ({ } report, { } question))
            {
                return Result.Fail(message);
            }
            List<AnswerEntity> rows = report.AnswersOf(question.QuestionId);
            AnswerEntity? entity = rows.FirstOrDefault(a => a.AnswerId == request.AnswerId);
            if (entity is null)
            {
                return Result.Fail($"Answer {request.AnswerId} was not found.");
            }
            rows.Remove(entity);
            return Result.Success();
        }
    }
}

/// <summary>
/// Submit: an editor, a report in progress, every answer valid. Withdraw: an editor, a submitted
/// report. Close: a reviewer, a submitted or reviewed report.
/// </summary>
public class ChangeReportStatusHandler : ReportHandlerBase, IRequestHandler<ChangeReportStatusCommand, IResult<ReportStateModel>>
{
    public ChangeReportStatusHandler(StubStore store, StandInUser user) : base(store, user) { }

    public Task<IResult<ReportStateModel>> Handle(ChangeReportStatusCommand request, CancellationToken cancellationToken)
        => Task.FromResult(Change(request));

    private IResult<ReportStateModel> Change(ChangeReportStatusCommand request)
    {
        lock (Store.Sync)
        {
            AccessPolicy level = request.Change == ReportStatusChange.Close ? AccessPolicy.Full : AccessPolicy.Write;
            ReportEntity? report = Find(request.ReportId, level, out string message);
            if (report is null)
            {
                return Result<ReportStateModel>.Fail(message);
            }
            string? refusal = (request.Change, report.Status) switch
            {
                (ReportStatusChange.Submit, ReportStatus.InProgress) when !report.IsValid() => "The report has answers that are not valid.",
                (ReportStatusChange.Submit, ReportStatus.InProgress) => null,
                (ReportStatusChange.Withdraw, ReportStatus.Submitted) => null,
                (ReportStatusChange.Close, ReportStatus.Submitted or ReportStatus.InReview) => null,
                _ => $"A report {report.Status} cannot be changed by {request.Change}."
            };
            if (refusal is not null)
            {
                return Result<ReportStateModel>.Fail(refusal);
            }
            report.Status = request.Change switch
            {
                ReportStatusChange.Submit => ReportStatus.Submitted,
                ReportStatusChange.Withdraw => ReportStatus.InProgress,
                _ => ReportStatus.Closed
            };
            return Result<ReportStateModel>.Success(report.State());
        }
    }
}
