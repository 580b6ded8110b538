using MediatR;
using Welvevex.Matchreporting.Application.Wrapper;

namespace Welvevex.Matchreporting.Application.Features.Reporting.Queries;

/// <summary>Every league with its seasons and each season's rounds, for the dashboard's filter.</summary>
public class GetLeaguesQuery : IRequest<IResult<IEnumerable<LeaguesResponseItem>>>
{
}

public class LeaguesResponseItem
{
    /// <summary>The league's id, also shown as its label.</summary>
    public string Id { get; set; } = "";

    public SeasonsResponseItem[] Seasons { get; set; } = Array.Empty<SeasonsResponseItem>();
}

public class SeasonsResponseItem
{
    public string Season { get; set; } = "";

    /// <summary>The rounds (matchdays) played in the season, ascending.</summary>
    public int[] Rounds { get; set; } = Array.Empty<int>();
}
