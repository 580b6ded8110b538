using MediatR;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Core.Enums;

namespace Welvevex.Matchreporting.Application.Features.Matchdata.Queries;

/// <summary>
/// One zero-based page of tournaments. OrderBy holds "Label Direction" strings; a blank
/// SearchString means no filter, otherwise TournamentId, Name, Season or LeagueId must contain it.
/// </summary>
public class GetPagedTournamentsQuery : IRequest<PaginatedResult<GetPagedTournamentsResponse>>
{
    public int PageNumber { get; set; }
    public int PageSize { get; set; }
    public string[] OrderBy { get; set; } = Array.Empty<string>();
    public string? SearchString { get; set; }
}

public class GetPagedTournamentsResponse
{
    public string TournamentId { get; set; } = "";
    public string Name { get; set; } = "";
    public string Season { get; set; } = "";
    public string LeagueId { get; set; } = "";
    public TournamentStatus Status { get; set; }
}
