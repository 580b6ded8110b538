/*
 * Holds the request for one report's details and the response the details page binds to: the
 * report's texts, snapshot, match, status, due date, options, form, data shares and access list.
 */
using MediatR;
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Models;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Application.Features.Models;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Core.Enums;

namespace Welvevex.Matchreporting.Application.Features.Administration.Reports.Queries;

/// <summary>One report as the administration's details page shows it.</summary>
public class GetReportDetailsQuery : IRequest<IResult<ReportDetailsResponse>>
{
    public Guid ReportId { get; set; }
}

public class ReportDetailsResponse
{
    public Guid ReportId { get; set; }

    public string Title { get; set; }

    public string Description { get; set; }

    public string Prefix { get; set; }

    public Guid TemplateId { get; set; }

    public int Version { get; set; }

    public string SnapshotTitle { get; set; }

    /// <summary>
    /// This is nullable, so readers must handle a null Match.
    /// </summary>
    public MatchModel? Match { get; set; }

    public ReportStatus Status { get; set; }

    public DateTime DueDateUTC { get; set; }

    /// <summary>
    /// Options, Form and the two lists start as new empty objects, so a response that never sets
    /// them holds no nulls.
    /// </summary>
    public ReportOptions Options { get; set; } = new();

    /// <summary>The report's form, for choosing the question a data share shows at.</summary>
    public FormModel Form { get; set; } = new();

    public List<DataShareModel> DataShares { get; set; } = new();

    public List<AccessEntry> AccessList { get; set; } = new();
}
