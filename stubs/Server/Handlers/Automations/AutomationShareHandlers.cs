// Stand-in for the backend: an automation's data shares and access list, which every report of a
// run gets a copy of.
using MediatR;
using Welvevex.Matchreporting.Application.Features.Administration.Automations.Commands;
using Welvevex.Matchreporting.Application.Features.Administration.Automations.Models;
using Welvevex.Matchreporting.Application.Features.Administration.Automations.Validators;
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Models;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Core.Enums;
using Welvevex.Matchreporting.Stubs.Server.Store;
using IResult = Welvevex.Matchreporting.Application.Wrapper.IResult;

namespace Welvevex.Matchreporting.Stubs.Server.Handlers.Automations;

internal static class AutomationDataShares
{
    public static DataShareResponseItem ToItem(DataShareModel share) => new()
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

internal static class AutomationAccess
{
    public static AccessResponseItem ToItem(AccessEntry entry) => new()
    {
        PersonId = entry.PersonId,
        Role = entry.Role,
        Access = entry.Access,
        Description = entry.Description
    };

    /// <summary>Adds the entry unless one with the same person or role and level exists.</summary>
    public static IResult<AccessResponseItem> Give(StoredAutomation automation, AccessEntry entry)
    {
        if (automation.AccessList.Any(a => a.PersonId == entry.PersonId && a.Role == entry.Role && a.Access == entry.Access))
        {
            return Result<AccessResponseItem>.Fail("This access is already given.");
        }
        automation.AccessList.Add(entry);
        return Result<AccessResponseItem>.Success(ToItem(entry), "Access given.");
    }

    public static IResult Revoke(StoredAutomation automation, Predicate<AccessEntry> matches)
        => automation.AccessList.RemoveAll(matches) > 0 ? Result.Success("Access revoked.") : Result.Fail("No such access was given.");
}

public class AddAutomationDataShareHandler : IRequestHandler<AddDataShareCommand, IResult<DataShareResponseItem>>
{
    private readonly StubStore _store;

    public AddAutomationDataShareHandler(StubStore store) => _store = store;

    /// <summary>The source question must be in the source snapshot, the target (when set) in the automation's.</summary>
    public Task<IResult<DataShareResponseItem>> Handle(AddDataShareCommand request, CancellationToken cancellationToken)
    {
        if (AutomationRules.Failures(new AddDataShareCommandValidator(), request) is { } failures)
        {
            return Task.FromResult<IResult<DataShareResponseItem>>(Result<DataShareResponseItem>.Fail(failures));
        }
        return Task.FromResult(_store.ChangeAutomation<IResult<DataShareResponseItem>>(request.AutomationId, a =>
        {
            IResult<DataShareModel> share = ReportFactory.NewDataShare(_store.FindSnapshot(request.SourceTemplateId, request.SourceVersion),
                _store.FindSnapshot(a.TemplateId, a.Version)?.Form, a.DataShares, request.QuestionId, request.SourceTemplateId, request.SourceVersion, request.SourceQuestionId);
            if (!share.Succeeded)
            {
                return Result<DataShareResponseItem>.Fail(share.Messages.ToArray());
            }
            a.DataShares.Add(share.Data);
            return Result<DataShareResponseItem>.Success(AutomationDataShares.ToItem(share.Data), "Data share added.");
        }, message => Result<DataShareResponseItem>.Fail(message)));
    }
}

public class RemoveAutomationDataShareHandler : IRequestHandler<RemoveDataShareCommand, IResult>
{
    private readonly StubStore _store;

    public RemoveAutomationDataShareHandler(StubStore store) => _store = store;

    public Task<IResult> Handle(RemoveDataShareCommand request, CancellationToken cancellationToken)
        => Task.FromResult(_store.ChangeAutomation(request.AutomationId, a =>
            a.DataShares.RemoveAll(s => ReportFactory.SameShare(s, request.QuestionId, request.SourceTemplateId, request.SourceVersion, request.SourceQuestionId)) > 0
                ? Result.Success("Data share removed.")
                : Result.Fail("No such data share.")));
}

public class GiveAutomationAccessToPersonHandler : IRequestHandler<GiveAccessToPersonCommand, IResult<AccessResponseItem>>
{
    private readonly StubStore _store;

    public GiveAutomationAccessToPersonHandler(StubStore store) => _store = store;

    public Task<IResult<AccessResponseItem>> Handle(GiveAccessToPersonCommand request, CancellationToken cancellationToken)
    {
        if (AutomationRules.Failures(new GiveAccessToPersonCommandValidator(), request) is { } failures)
        {
            return Task.FromResult<IResult<AccessResponseItem>>(Result<AccessResponseItem>.Fail(failures));
        }
        return Task.FromResult(_store.ChangeAutomation(request.AutomationId,
            a => AutomationAccess.Give(a, new AccessEntry { PersonId = request.PersonId, Access = request.Access, Description = request.Description }),
            message => Result<AccessResponseItem>.Fail(message)));
    }
}

public class GiveAutomationAccessToRoleHandler : IRequestHandler<GiveAccessToRoleCommand, IResult<AccessResponseItem>>
{
    private readonly StubStore _store;

    public GiveAutomationAccessToRoleHandler(StubStore store) => _store = store;

    public Task<IResult<AccessResponseItem>> Handle(GiveAccessToRoleCommand request, CancellationToken cancellationToken)
    {
        if (AutomationRules.Failures(new GiveAccessToRoleCommandValidator(), request) is { } failures)
        {
            return Task.FromResult<IResult<AccessResponseItem>>(Result<AccessResponseItem>.Fail(failures));
        }
        return Task.FromResult(_store.ChangeAutomation(request.AutomationId,
            a => AutomationAccess.Give(a, new AccessEntry { Role = request.Role, Access = request.Access, Description = request.Description }),
            message => Result<AccessResponseItem>.Fail(message)));
    }
}

/// <summary>Removes the person's entries with that level; entries given to roles stay.</summary>
public class RevokeAutomationAccessFromPersonHandler : IRequestHandler<RevokeAccessFromPersonCommand, IResult>
{
    private readonly StubStore _store;

    public RevokeAutomationAccessFromPersonHandler(StubStore store) => _store = store;

    public Task<IResult> Handle(RevokeAccessFromPersonCommand request, CancellationToken cancellationToken)
        => Task.FromResult(_store.ChangeAutomation(request.AutomationId,
            a => AutomationAccess.Revoke(a, e => e.PersonId == request.PersonId && e.Access == request.Access)));
}

/// <summary>Removes the role's entries with that level; personal entries stay.</summary>
public class RevokeAutomationAccessFromRoleHandler : IRequestHandler<RevokeAccessFromRoleCommand, IResult>
{
    private readonly StubStore _store;

    public RevokeAutomationAccessFromRoleHandler(StubStore store) => _store = store;

    public Task<IResult> Handle(RevokeAccessFromRoleCommand request, CancellationToken cancellationToken)
        => Task.FromResult(_store.ChangeAutomation(request.AutomationId,
            a => AutomationAccess.Revoke(a, e => e.PersonId is null && e.Role == request.Role && e.Access == request.Access)));
}

/// <summary>
/// Makes, for every match of every linked tournament that has no report from this automation yet,
/// a report from the automation's snapshot with its options, access list and data shares, and
/// moves its reports still in progress made from another snapshot to the automation's
/// (ReportEntity.MoveTo).
/// </summary>
public class ExecuteAutomationHandler : IRequestHandler<ExecuteAutomationCommand, IResult>
{
    private readonly StubStore _store;

    public ExecuteAutomationHandler(StubStore store) => _store = store;

    public Task<IResult> Handle(ExecuteAutomationCommand request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(_store.ChangeAutomation(request.AutomationId, a =>
        {
            StoredSnapshot? snapshot = _store.FindSnapshot(a.TemplateId, a.Version);
            if (snapshot is null)
            {
                return Result.Fail("The automation's snapshot does not exist.");
            }
            int created = 0, existed = 0, updated = 0;
            List<string> failures = new();
            foreach (MatchdataMatch match in _store.Matches.Where(m => a.TournamentIds.Contains(m.Match.TournamentId)))
            {
                if (_store.Reports.Any(r => r.AutomationId == a.AutomationId && r.MatchId == match.Match.MatchId))
                {
                    existed++;
                    continue;
                }
                IResult<ReportEntity> report = ReportFactory.Create(snapshot, match.Match, snapshot.Title, snapshot.Description,
                    snapshot.Prefix, a.Options, a.AccessList, a.DataShares, a.AutomationId);
                if (report.Succeeded)
                {
                    _store.Reports.Add(report.Data);
                    created++;
                }
                else
                {
                    failures.AddRange(report.Messages.Select(m => $"Match {match.Match.MatchId} ({match.Match.ToAbbrString()}): {m}"));
                }
            }
            foreach (ReportEntity report in _store.Reports.Where(r => r.AutomationId == a.AutomationId && r.Status == ReportStatus.InProgress
                                                                      && (r.TemplateId != a.TemplateId || r.Version != a.Version)))
            {
                report.MoveTo(snapshot);
                updated++;
            }
            List<string> messages = new() { $"{created} reports created.", $"{existed} reports already existed.", $"{updated} reports updated." };
            messages.AddRange(failures);
            return Result.Success(messages.ToArray());
        }));
    }
}
