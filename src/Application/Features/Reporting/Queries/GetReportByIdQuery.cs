using MediatR;
using Welvevex.Matchreporting.Application.Features.Models;
using Welvevex.Matchreporting.Application.Features.Models.Matches;
using Welvevex.Matchreporting.Application.Features.Reporting.Models;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Forms;
using Welvevex.Matchreporting.Shared.Requests.Identity;

namespace Welvevex.Matchreporting.Application.Features.Reporting.Queries;

/// <summary>Everything the report page shows: title, match, state, the user's permissions and the questions by section.</summary>
public class GetReportByIdQuery : IRequest<IResult<GetReportByIdResponse>>
{
    public Guid ReportId { get; set; }
}

public class GetReportByIdResponse
{
    public Guid ReportId { get; set; }

    public string Title { get; set; }

    public string? Description { get; set; }

    public DateTime DueDateUTC { get; set; }

    public MatchModel Match { get; set; }

    public List<PersonnelModel> Personnel { get; set; } = new();

    public ReportStateModel State { get; set; } = new();

    public ReportAccessPermissions Permissions { get; set; } = new();

    public List<ReportSectionResponse> Sections { get; set; } = new();
}

public class ReportSectionResponse
{
    public string Title { get; set; }

    public string? Description { get; set; }

    public List<ReportQuestionResponse> Questions { get; set; } = new();
}

/// <summary>A question of the report with the questions of other reports shared into it.</summary>
public class ReportQuestionResponse
{
    public Question Question { get; set; }

    public List<ReportDataShareModel> DataShares { get; set; } = new();
}
