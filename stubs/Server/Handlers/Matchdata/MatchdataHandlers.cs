// Stand-in for the backend: the match-data queries, answered from the store's match-data feed.
using MediatR;
using Welvevex.Matchreporting.Application.Features.Matchdata.Queries;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Stubs.Server.Store;

namespace Welvevex.Matchreporting.Stubs.Server.Handlers.Matchdata;

public class GetPagedTournamentsHandler : IRequestHandler<GetPagedTournamentsQuery, PaginatedResult<GetPagedTournamentsResponse>>
{
    private readonly StubStore _store;

    public GetPagedTournamentsHandler(StubStore store) => _store = store;

    public Task<PaginatedResult<GetPagedTournamentsResponse>> Handle(GetPagedTournamentsQuery request, CancellationToken cancellationToken)
        => Task.FromResult(_store.Tournaments
            .Where(t => Paging.Matches(request.SearchString, t.TournamentId, t.Name, t.Season, t.LeagueId))
            .Select(t => new GetPagedTournamentsResponse { TournamentId = t.TournamentId, Name = t.Name, Season = t.Season, LeagueId = t.LeagueId, Status = t.Status })
            .ToPage(request.PageNumber, request.PageSize, request.OrderBy));
}

/// <summary>
/// Matches of one tournament, or of all when TournamentId is null. Sort labels may name the
/// response ("Match.HomeTeam.NameAbbr") or the match itself ("HomeTeam.NameAbbr").
/// </summary>
public class GetPagedMatchesHandler : IRequestHandler<GetPagedMatchesQuery, PaginatedResult<GetPagedMatchesResponse>>
{
    private readonly StubStore _store;

    public GetPagedMatchesHandler(StubStore store) => _store = store;

    public Task<PaginatedResult<GetPagedMatchesResponse>> Handle(GetPagedMatchesQuery request, CancellationToken cancellationToken)
        => Task.FromResult(_store.Matches
            .Select(m => m.Match)
            .Where(m => request.TournamentId is null || m.TournamentId == request.TournamentId)
            .Where(m => Paging.Matches(request.SearchString, m.MatchId, m.HomeTeam.Name, m.HomeTeam.NameAbbr,
                m.AwayTeam.Name, m.AwayTeam.NameAbbr, m.Status))
            .ToPage(request.PageNumber, request.PageSize, request.OrderBy.WithoutPrefix("Match."),
                match => new GetPagedMatchesResponse { Match = match }));
}

public class GetMatchByIdHandler : IRequestHandler<GetMatchByIdQuery, IResult<GetMatchByIdResponse>>
{
    private readonly StubStore _store;

    public GetMatchByIdHandler(StubStore store) => _store = store;

    public Task<IResult<GetMatchByIdResponse>> Handle(GetMatchByIdQuery request, CancellationToken cancellationToken)
    {
        MatchdataMatch? match = _store.FindMatch(request.MatchId);
        IResult<GetMatchByIdResponse> result = match is null
            ? Result<GetMatchByIdResponse>.Fail($"Match {request.MatchId} was not found.")
            : Result<GetMatchByIdResponse>.Success(new GetMatchByIdResponse { Match = match.Match, Personnel = match.Personnel });
        return Task.FromResult(result);
    }
}
