using MediatR;
using Welvevex.Matchreporting.Application.Features.Models;
using Welvevex.Matchreporting.Application.Features.Models.Matches;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Core.Enums;
using Welvevex.Matchreporting.Shared.Requests.Identity;

namespace Welvevex.Matchreporting.Application.Features.Reporting.Queries;

/// <summary>A match with its personnel, the reports the user may see, and the user's permissions on each.</summary>
public class GetReportsByMatchIdQuery : IRequest<IResult<GetReportsByMatchIdResponse>>
{
    public int MatchId { get; set; }
}

public class GetReportsByMatchIdResponse
{
    public MatchModel Match { get; set; } = new();

    public IEnumerable<PersonnelModel> Personnel { get; set; } = Array.Empty<PersonnelModel>();

    /// <summary>One entry per report in Reports.</summary>
    public IEnumerable<ReportAccessPermissions> Permissions { get; set; } = Array.Empty<ReportAccessPermissions>();

    public IEnumerable<ReportResponseItem> Reports { get; set; } = Array.Empty<ReportResponseItem>();
}

/// <summary>A report as lists show it.</summary>
public class ReportResponseItem
{
    public Guid ReportId { get; set; }
    public string Title { get; set; } = "";
    public string Description { get; set; } = "";
    public ReportStatus Status { get; set; }
}
