// Stand-in for the backend: creating, listing, reading, changing and deleting automations.
using FluentValidation;
using FluentValidation.Results;
using MediatR;
using Welvevex.Matchreporting.Application.Features.Administration.Automations.Commands;
using Welvevex.Matchreporting.Application.Features.Administration.Automations.Models;
using Welvevex.Matchreporting.Application.Features.Administration.Automations.Queries;
using Welvevex.Matchreporting.Application.Features.Administration.Automations.Validators;
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Models;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Stubs.Server.Store;
using IResult = Welvevex.Matchreporting.Application.Wrapper.IResult;

namespace Welvevex.Matchreporting.Stubs.Server.Handlers.Automations;

internal static class AutomationRules
{
    /// <summary>The validator's messages, or null when the request passes.</summary>
    public static string[]? Failures<T>(IValidator<T> validator, T request)
    {
        ValidationResult validation = validator.Validate(request);
        return validation.IsValid ? null : validation.Errors.Select(e => e.ErrorMessage).Distinct().ToArray();
    }

    public static ReportOptions ToOptions(IAutomationOptions options) => new()
    {
        PublishDaysBeforeDueDate = options.PublishDaysBeforeDueDate,
        SyncDueDateFromMatchWithOffset = options.SyncDueDateFromMatchWithOffset,
        FixedDueDateUTC = options.FixedDueDateUTC,
        AutoSubmit = options.AutoSubmit
    };

    public static TournamentResponseItem? Tournament(StubStore store, string tournamentId)
        => store.Tournaments.Where(t => t.TournamentId == tournamentId)
            .Select(t => new TournamentResponseItem
            {
                TournamentId = t.TournamentId,
                Name = t.Name,
                Season = t.Season,
                LeagueId = t.LeagueId,
                League = store.Leagues.FirstOrDefault(l => l.LeagueId == t.LeagueId)?.Name ?? t.LeagueId
            })
            .FirstOrDefault();
}

public class CreateAutomationHandler : IRequestHandler<CreateAutomationCommand, IResult<Guid>>
{
    private readonly StubStore _store;

    public CreateAutomationHandler(StubStore store) => _store = store;

    public Task<IResult<Guid>> Handle(CreateAutomationCommand request, CancellationToken cancellationToken)
    {
        if (AutomationRules.Failures(new CreateAutomationCommandValidator(), request) is { } failures)
        {
            return Task.FromResult<IResult<Guid>>(Result<Guid>.Fail(failures));
        }
        lock (_store.Sync)
        {
            if (_store.FindSnapshot(request.TemplateId, request.Version) is null)
            {
                return Task.FromResult<IResult<Guid>>(Result<Guid>.Fail("The snapshot does not exist."));
            }
            StoredAutomation automation = new()
            {
                AutomationId = Guid.NewGuid(),
                Name = request.Name,
                Description = request.Description,
                TemplateId = request.TemplateId,
                Version = request.Version,
                Options = AutomationRules.ToOptions(request)
            };
            _store.Automations.Add(automation.AutomationId, automation);
            return Task.FromResult<IResult<Guid>>(Result<Guid>.Success(automation.AutomationId, "Automation created."));
        }
    }
}

public class GetPagedAutomationHandler : IRequestHandler<GetPagedAutomationQuery, PaginatedResult<AutomationResponseItem>>
{
    private readonly StubStore _store;

    public GetPagedAutomationHandler(StubStore store) => _store = store;

    public Task<PaginatedResult<AutomationResponseItem>> Handle(GetPagedAutomationQuery request, CancellationToken cancellationToken)
    {
        lock (_store.Sync)
        {
            return Task.FromResult(_store.Automations.Values
                .Where(a => Paging.Matches(request.SearchString, a.Name, a.Description))
                .Select(a => new AutomationResponseItem { AutomationId = a.AutomationId, Name = a.Name, Description = a.Description })
                .ToPage(request.PageNumber, request.PageSize, request.OrderBy));
        }
    }
}

public class GetAutomationByIdHandler : IRequestHandler<GetAutomationByIdQuery, IResult<GetAutomationByIdResponse>>
{
    private readonly StubStore _store;

    public GetAutomationByIdHandler(StubStore store) => _store = store;

    public Task<IResult<GetAutomationByIdResponse>> Handle(GetAutomationByIdQuery request, CancellationToken cancellationToken)
        => Task.FromResult(_store.ChangeAutomation<IResult<GetAutomationByIdResponse>>(request.AutomationId, a =>
        {
            StoredSnapshot? snapshot = _store.FindSnapshot(a.TemplateId, a.Version);
            return Result<GetAutomationByIdResponse>.Success(new GetAutomationByIdResponse
            {
                AutomationId = a.AutomationId,
                Name = a.Name,
                Description = a.Description,
                TemplateId = a.TemplateId,
                Version = a.Version,
                SnapshotTitle = snapshot?.Title,
                SnapshotForm = snapshot?.Form.DeepCopy() ?? new(),
                PublishDaysBeforeDueDate = a.Options.PublishDaysBeforeDueDate,
                SyncDueDateFromMatchWithOffset = a.Options.SyncDueDateFromMatchWithOffset,
                FixedDueDateUTC = a.Options.FixedDueDateUTC,
                AutoSubmit = a.Options.AutoSubmit,
                Tournaments = a.TournamentIds.Select(id => AutomationRules.Tournament(_store, id)).OfType<TournamentResponseItem>().ToList(),
                DataShares = a.DataShares.Select(AutomationDataShares.ToItem).ToList(),
                AccessList = a.AccessList.Select(AutomationAccess.ToItem).ToList()
            });
        }, message => Result<GetAutomationByIdResponse>.Fail(message)));
}

public class DeleteAutomationHandler : IRequestHandler<DeleteAutomationCommand, IResult>
{
    private readonly StubStore _store;

    public DeleteAutomationHandler(StubStore store) => _store = store;

    public Task<IResult> Handle(DeleteAutomationCommand request, CancellationToken cancellationToken)
        => Task.FromResult(_store.ChangeAutomation(request.AutomationId, a =>
        {
            _store.Automations.Remove(a.AutomationId);
            return Result.Success("Automation deleted.");
        }));
}

public class ChangeDescriptionHandler : IRequestHandler<ChangeDescriptionCommand, IResult>
{
    private readonly StubStore _store;

    public ChangeDescriptionHandler(StubStore store) => _store = store;

    public Task<IResult> Handle(ChangeDescriptionCommand request, CancellationToken cancellationToken)
    {
        if (AutomationRules.Failures(new ChangeDescriptionCommandValidator(), request) is { } failures)
        {
            return Task.FromResult<IResult>(Result.Fail(failures));
        }
        return Task.FromResult(_store.ChangeAutomation(request.AutomationId, a =>
        {
            a.Name = request.Name;
            a.Description = request.Description;
            return Result.Success("Automation changed.");
        }));
    }
}

public class UpdateAutomationOptionsHandler : IRequestHandler<UpdateAutomationOptionsCommand, IResult>
{
    private readonly StubStore _store;

    public UpdateAutomationOptionsHandler(StubStore store) => _store = store;

    public Task<IResult> Handle(UpdateAutomationOptionsCommand request, CancellationToken cancellationToken)
    {
        if (AutomationRules.Failures(new UpdateAutomationOptionsCommandValidator(), request) is { } failures)
        {
            return Task.FromResult<IResult>(Result.Fail(failures));
        }
        return Task.FromResult(_store.ChangeAutomation(request.AutomationId, a =>
        {
            if (_store.FindSnapshot(request.TemplateId, request.Version) is null)
            {
                return Result.Fail("The snapshot does not exist.");
            }
            a.TemplateId = request.TemplateId;
            a.Version = request.Version;
            a.Options = AutomationRules.ToOptions(request);
            return Result.Success("Options updated.");
        }));
    }
}

public class GetTournamentsLookupHandler : IRequestHandler<GetTournamentsLookupQuery, IResult<IEnumerable<TournamentResponseItem>>>
{
    private readonly StubStore _store;

    public GetTournamentsLookupHandler(StubStore store) => _store = store;

    public Task<IResult<IEnumerable<TournamentResponseItem>>> Handle(GetTournamentsLookupQuery request, CancellationToken cancellationToken)
        => Task.FromResult<IResult<IEnumerable<TournamentResponseItem>>>(Result<IEnumerable<TournamentResponseItem>>.Success(
            _store.Tournaments.Select(t => AutomationRules.Tournament(_store, t.TournamentId)!).ToList()));
}

public class AddTournamentHandler : IRequestHandler<AddTournamentCommand, IResult<TournamentResponseItem>>
{
    private readonly StubStore _store;

    public AddTournamentHandler(StubStore store) => _store = store;

    public Task<IResult<TournamentResponseItem>> Handle(AddTournamentCommand request, CancellationToken cancellationToken)
        => Task.FromResult(_store.ChangeAutomation<IResult<TournamentResponseItem>>(request.AutomationId, a =>
        {
            TournamentResponseItem? tournament = AutomationRules.Tournament(_store, request.TournamentId);
            if (tournament is null)
            {
                return Result<TournamentResponseItem>.Fail($"Tournament {request.TournamentId} was not found.");
            }
            if (a.TournamentIds.Contains(request.TournamentId))
            {
                return Result<TournamentResponseItem>.Fail("The tournament is already linked.");
            }
            a.TournamentIds.Add(request.TournamentId);
            return Result<TournamentResponseItem>.Success(tournament, "Tournament added.");
        }, message => Result<TournamentResponseItem>.Fail(message)));
}

public class RemoveTournamentHandler : IRequestHandler<RemoveTournamentCommand, IResult>
{
    private readonly StubStore _store;

    public RemoveTournamentHandler(StubStore store) => _store = store;

    public Task<IResult> Handle(RemoveTournamentCommand request, CancellationToken cancellationToken)
        => Task.FromResult(_store.ChangeAutomation(request.AutomationId, a => a.TournamentIds.Remove(request.TournamentId)
            ? Result.Success("Tournament removed.")
            : Result.Fail("The tournament is not linked.")));
}
