// Stand-in for the backend: the dashboard's and the match page's queries: leagues with seasons
// and rounds, a page of matches with the reports the user may see, and one match with its reports
// and the user's permissions on them. Which reports a user sees: ReportAccess.IsListed.
using MediatR;
using Welvevex.Matchreporting.Application.Features.Reporting.Queries;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Stubs.Server.Identity;
using Welvevex.Matchreporting.Stubs.Server.Store;

namespace Welvevex.Matchreporting.Stubs.Server.Handlers.Reporting;

internal static class MatchReports
{
    /// <summary>The reports of the match listed for the user, by title; call under StubStore.Sync.</summary>
    public static List<ReportEntity> Listed(StubStore store, int matchId, StandInUser user)
    {
        DateTime now = DateTime.UtcNow;
        return store.Reports
            .Where(r => r.MatchId == matchId && ReportAccess.IsListed(store, r, user, now))
            .OrderBy(r => r.Title, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    public static ReportResponseItem ToItem(ReportEntity report) => new()
    {
        ReportId = report.ReportId,
        Title = report.Title,
        Description = report.Description ?? "",
        Status = report.Status
    };
}

public class GetLeaguesHandler : IRequestHandler<GetLeaguesQuery, IResult<IEnumerable<LeaguesResponseItem>>>
{
    private readonly StubStore _store;

    public GetLeaguesHandler(StubStore store) => _store = store;

    public Task<IResult<IEnumerable<LeaguesResponseItem>>> Handle(GetLeaguesQuery request, CancellationToken cancellationToken)
    {
        List<LeaguesResponseItem> leagues = _store.Leagues.Select(league => new LeaguesResponseItem
        {
            Id = league.LeagueId,
            Seasons = _store.Tournaments
                .Where(t => t.LeagueId == league.LeagueId)
                .Select(t => t.Season)
                .Distinct()
                .Order()
                .Select(season => new SeasonsResponseItem
                {
                    Season = season,
                    Rounds = _store.Matches
                        .Where(m => m.LeagueId == league.LeagueId && m.Season == season)
                        .Select(m => m.Match.Matchday)
                        .Distinct()
                        .Order()
                        .ToArray()
                })
                .ToArray()
        }).ToList();
        return Task.FromResult<IResult<IEnumerable<LeaguesResponseItem>>>(Result<IEnumerable<LeaguesResponseItem>>.Success(leagues));
    }
}

/// <summary>
/// The dashboard's matches: in a date range (whole days, either end open) and/or of a league,
/// season and round (each optional); the page sends one mode's fields only.
/// </summary>
public class GetDashboardMatchesHandler : IRequestHandler<GetPagedMatchesQuery, PaginatedResult<GetPagedMatchesResponse>>
{
    private readonly StubStore _store;
    private readonly StandInUser _user;

    public GetDashboardMatchesHandler(StubStore store, StandInUser user)
    {
        _store = store;
        _user = user;
    }

    public Task<PaginatedResult<GetPagedMatchesResponse>> Handle(GetPagedMatchesQuery request, CancellationToken cancellationToken)
    {
        DateTime? from = request.FromDate?.Date;
        DateTime? until = request.ToDate?.Date.AddDays(1);
        lock (_store.Sync)
        {
            return Task.FromResult(_store.Matches
                .Where(m => from is null || m.Match.DateUTC >= from)
                .Where(m => until is null || m.Match.DateUTC < until)
                .Where(m => request.LeagueId is null || m.LeagueId == request.LeagueId)
                .Where(m => request.Season is null || m.Season == request.Season)
                .Where(m => request.Matchday is null || m.Match.Matchday == request.Matchday)
                .Where(m => Paging.Matches(request.SearchString, m.Match.HomeTeam.Name, m.Match.HomeTeam.NameAbbr,
                    m.Match.AwayTeam.Name, m.Match.AwayTeam.NameAbbr))
                .Select(m => new GetPagedMatchesResponse
                {
                    Match = m.Match,
                    Reports = MatchReports.Listed(_store, m.Match.MatchId, _user).Select(MatchReports.ToItem).ToList()
                })
                .ToPage(request.PageNumber, request.PageSize, request.OrderBy));
        }
    }
}

public class GetReportsByMatchIdHandler : IRequestHandler<GetReportsByMatchIdQuery, IResult<GetReportsByMatchIdResponse>>
{
    private readonly StubStore _store;
    private readonly StandInUser _user;

    public GetReportsByMatchIdHandler(StubStore store, StandInUser user)
    {
        _store = store;
        _user = user;
    }

    public Task<IResult<GetReportsByMatchIdResponse>> Handle(GetReportsByMatchIdQuery request, CancellationToken cancellationToken)
    {
        MatchdataMatch? match = _store.FindMatch(request.MatchId);
        if (match is null)
        {
            return Task.FromResult<IResult<GetReportsByMatchIdResponse>>(Result<GetReportsByMatchIdResponse>.Fail($"Match {request.MatchId} was not found."));
        }
        lock (_store.Sync)
        {
            List<ReportEntity> reports = MatchReports.Listed(_store, request.MatchId, _user);
            return Task.FromResult<IResult<GetReportsByMatchIdResponse>>(Result<GetReportsByMatchIdResponse>.Success(new GetReportsByMatchIdResponse
            {
                Match = match.Match,
                Personnel = match.Personnel,
                Permissions = reports.Select(r => ReportAccess.Permissions(_store, r, _user)).ToList(),
                Reports = reports.Select(MatchReports.ToItem).ToList()
            }));
        }
    }
}
