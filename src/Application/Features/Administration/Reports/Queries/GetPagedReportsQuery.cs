using MediatR;
using Welvevex.Matchreporting.Application.Features.Models;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Core.Enums;

namespace Welvevex.Matchreporting.Application.Features.Administration.Reports.Queries;

/// <summary>
/// One page of all reports. OrderBy holds "Label Direction" strings on GetPagedReportsResponse
/// (Title, Status, Match.DateUTC ...); a blank SearchString means no filter, otherwise the title or
/// the match's text must contain it.
/// </summary>
public class GetPagedReportsQuery : IRequest<PaginatedResult<GetPagedReportsResponse>>
{
    public int PageNumber { get; set; }

    public int PageSize { get; set; }

    public string[] OrderBy { get; set; } = Array.Empty<string>();

    public string SearchString { get; set; }
}

public class GetPagedReportsResponse
{
    public Guid ReportId { get; set; }

    public string Title { get; set; }

    public MatchModel? Match { get; set; }

    public ReportStatus Status { get; set; }
}
