// Stand-in for the backend: the administration of reports: creating one from a snapshot for a
// match, listing, reading one, and changing its options, data shares and access.
using FluentValidation;
using FluentValidation.Results;
using MediatR;
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Commands;
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Models;
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Queries;
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Validators;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Stubs.Server.Identity;
using Welvevex.Matchreporting.Stubs.Server.Store;
using IResult = Welvevex.Matchreporting.Application.Wrapper.IResult;

namespace Welvevex.Matchreporting.Stubs.Server.Handlers.Reports;

internal static class ReportRequests
{
    public const string NotFound = "The report was not found.";

    /// <summary>The failures of every rule set, or an empty list.</summary>
    public static string[] Validate<T>(IValidator<T> validator, T request)
    {
        ValidationResult result = validator.Validate(request, options => options.IncludeAllRuleSets());
        return result.Errors.Select(e => e.ErrorMessage).Distinct().ToArray();
    }
}

public class CreateReportFromSnapshotHandler : IRequestHandler<CreateReportFromSnapshotCommand, IResult<Guid>>
{
    /// <summary>A report made by hand is listed this many days before it is due, as automations start.</summary>
    public const int PublishDaysBeforeDueDate = 14;

    private readonly StubStore _store;

    public CreateReportFromSnapshotHandler(StubStore store) => _store = store;

    public Task<IResult<Guid>> Handle(CreateReportFromSnapshotCommand request, CancellationToken cancellationToken)
        => Task.FromResult(Create(request));

    private IResult<Guid> Create(CreateReportFromSnapshotCommand request)
    {
        string[] errors = ReportRequests.Validate(new CreateReportFromSnapshotCommandValidator(), request);
        if (errors.Length > 0)
        {
            return Result<Guid>.Fail(errors);
        }
        lock (_store.Sync)
        {
            StoredSnapshot? snapshot = _store.FindSnapshot(request.TemplateId, request.Version);
            MatchdataMatch? match = _store.FindMatch(request.MatchId!.Value);
            if (snapshot is null || match is null)
            {
                return Result<Guid>.Fail(snapshot is null ? "The snapshot was not found." : "The match was not found.");
            }
            ReportOptions options = new()
            {
                PublishDaysBeforeDueDate = PublishDaysBeforeDueDate,
                SyncDueDateFromMatchWithOffset = request.SyncDueDateFromMatchWithOffset,
                FixedDueDateUTC = request.FixedDueDateUTC,
                AutoSubmit = request.AutoSubmit
            };
            IResult<ReportEntity> created = ReportFactory.Create(snapshot, match.Match, request.Title, request.Description, request.Prefix, options);
            if (!created.Succeeded)
            {
                return Result<Guid>.Fail(created.Messages.ToArray());
            }
            _store.Reports.Add(created.Data);
            return Result<Guid>.Success(created.Data.ReportId, $"Report '{created.Data.Title}' created.");
        }
    }
}

public class GetPagedReportsHandler : IRequestHandler<GetPagedReportsQuery, PaginatedResult<GetPagedReportsResponse>>
{
    private readonly StubStore _store;
    private readonly StandInUser _user;

    public GetPagedReportsHandler(StubStore store, StandInUser user)
    {
        _store = store;
        _user = user;
    }

    public Task<PaginatedResult<GetPagedReportsResponse>> Handle(GetPagedReportsQuery request, CancellationToken cancellationToken)
    {
        lock (_store.Sync)
        {
            DateTime now = DateTime.UtcNow;
            List<GetPagedReportsResponse> items = _store.Reports
                .Where(r => ReportAccess.IsListed(_store, r, _user, now))
                .Select(r => new GetPagedReportsResponse
                {
                    ReportId = r.ReportId,
                    Title = r.Title,
                    Match = _store.FindMatch(r.MatchId)?.Match,
                    Status = r.Status
                })
                .Where(r => Paging.Matches(request.SearchString, r.Title, r.Match?.ToDetailedString()))
                .ToList();
            return Task.FromResult(items.ToPage(request.PageNumber, request.PageSize, request.OrderBy));
        }
    }
}

public class GetReportDetailsHandler : IRequestHandler<GetReportDetailsQuery, IResult<ReportDetailsResponse>>
{
    private readonly StubStore _store;

    public GetReportDetailsHandler(StubStore store) => _store = store;

    public Task<IResult<ReportDetailsResponse>> Handle(GetReportDetailsQuery request, CancellationToken cancellationToken)
    {
        lock (_store.Sync)
        {
            ReportEntity? report = _store.FindReport(request.ReportId);
            if (report is null)
            {
                return Task.FromResult<IResult<ReportDetailsResponse>>(Result<ReportDetailsResponse>.Fail(ReportRequests.NotFound));
            }
            ReportDetailsResponse response = new()
            {
                ReportId = report.ReportId,
                Title = report.Title,
                Description = report.Description,
                Prefix = report.Prefix,
                TemplateId = report.TemplateId,
                Version = report.Version,
                SnapshotTitle = report.SnapshotTitle,
                Match = _store.FindMatch(report.MatchId)?.Match,
                Status = report.Status,
                DueDateUTC = report.DueDateUTC,
                Options = report.Options,
                Form = report.Form,
                DataShares = report.DataShares,
                AccessList = report.AccessList
            };
            // A copy, made under the lock, so later changes cannot tear the answer.
            return Task.FromResult<IResult<ReportDetailsResponse>>(Result<ReportDetailsResponse>.Success(TemplateJson.Copy(response)));
        }
    }
}

public class SetOptionsHandler : IRequestHandler<SetOptionsCommand, IResult>
{
    private readonly StubStore _store;

    public SetOptionsHandler(StubStore store) => _store = store;

    public Task<IResult> Handle(SetOptionsCommand request, CancellationToken cancellationToken)
    {
        string[] errors = ReportRequests.Validate(new SetOptionsCommandValidator(), request);
        if (errors.Length > 0)
        {
            return Task.FromResult<IResult>(Result.Fail(errors));
        }
        lock (_store.Sync)
        {
            ReportEntity? report = _store.FindReport(request.ReportId);
            if (report is null)
            {
                return Task.FromResult<IResult>(Result.Fail(ReportRequests.NotFound));
            }
            IResult<DateTime> dueDate = ReportFactory.DueDate(_store.FindMatch(report.MatchId)?.Match, request.Options);
            if (!dueDate.Succeeded)
            {
                return Task.FromResult<IResult>(Result.Fail(dueDate.Messages.ToArray()));
            }
            report.Options = request.Options.Copy();
            report.DueDateUTC = dueDate.Data;
            return Task.FromResult<IResult>(Result.Success("Options saved."));
        }
    }
}

public class AddReportDataShareHandler : IRequestHandler<AddDataShareCommand, IResult<DataShareModel>>
{
    private readonly StubStore _store;

    public AddReportDataShareHandler(StubStore store) => _store = store;

    public Task<IResult<DataShareModel>> Handle(AddDataShareCommand request, CancellationToken cancellationToken)
        => Task.FromResult(Add(request));

    private IResult<DataShareModel> Add(AddDataShareCommand request)
    {
        string[] errors = ReportRequests.Validate(new AddDataShareCommandValidator(), request);
        if (errors.Length > 0)
        {
            return Result<DataShareModel>.Fail(errors);
        }
        lock (_store.Sync)
        {
            ReportEntity? report = _store.FindReport(request.ReportId);
            if (report is null)
            {
                return Result<DataShareModel>.Fail(ReportRequests.NotFound);
            }
            IResult<DataShareModel> share = ReportFactory.NewDataShare(_store.FindSnapshot(request.SourceTemplateId, request.SourceVersion),
                report.Form, report.DataShares, request.QuestionId, request.SourceTemplateId, request.SourceVersion, request.SourceQuestionId);
            if (!share.Succeeded)
            {
                return share;
            }
            report.DataShares.Add(share.Data);
            return Result<DataShareModel>.Success(share.Data, "Data share added.");
        }
    }
}

public class GiveReportAccessToPersonHandler : IRequestHandler<GiveAccessToPersonCommand, IResult<AccessEntry>>
{
    private readonly StubStore _store;

    public GiveReportAccessToPersonHandler(StubStore store) => _store = store;

    public Task<IResult<AccessEntry>> Handle(GiveAccessToPersonCommand request, CancellationToken cancellationToken)
        => Task.FromResult(ReportAccessEntries.Add(_store, request.ReportId,
            ReportRequests.Validate(new GiveAccessToPersonCommandValidator(), request),
            new AccessEntry { PersonId = request.PersonId, Access = request.Access, Description = request.Description }));
}

public class GiveReportAccessToRoleHandler : IRequestHandler<GiveAccessToRoleCommand, IResult<AccessEntry>>
{
    private readonly StubStore _store;

    public GiveReportAccessToRoleHandler(StubStore store) => _store = store;

    public Task<IResult<AccessEntry>> Handle(GiveAccessToRoleCommand request, CancellationToken cancellationToken)
        => Task.FromResult(ReportAccessEntries.Add(_store, request.ReportId,
            ReportRequests.Validate(new GiveAccessToRoleCommandValidator(), request),
            new AccessEntry { Role = request.Role, Access = request.Access, Description = request.Description }));
}

internal static class ReportAccessEntries
{
    /// <summary>Adds the entry unless the request is invalid or the same entry exists.</summary>
    public static IResult<AccessEntry> Add(StubStore store, Guid reportId, string[] errors, AccessEntry entry)
    {
        if (errors.Length > 0)
        {
            return Result<AccessEntry>.Fail(errors);
        }
        lock (store.Sync)
        {
            ReportEntity? report = store.FindReport(reportId);
            if (report is null)
            {
                return Result<AccessEntry>.Fail(ReportRequests.NotFound);
            }
            if (report.AccessList.Any(a => a.PersonId == entry.PersonId && a.Role == entry.Role && a.Access == entry.Access))
            {
                return Result<AccessEntry>.Fail("This access exists already.");
            }
            report.AccessList.Add(entry);
            return Result<AccessEntry>.Success(entry, "Access given.");
        }
    }
}
