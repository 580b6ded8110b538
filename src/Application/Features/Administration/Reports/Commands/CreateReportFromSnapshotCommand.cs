using MediatR;
using Welvevex.Matchreporting.Application.Wrapper;

namespace Welvevex.Matchreporting.Application.Features.Administration.Reports.Commands;

/// <summary>
/// Makes a report for a match from a template snapshot, due by an offset from the match's date or
/// at a fixed date; the new report's id comes back.
/// </summary>
public class CreateReportFromSnapshotCommand : IRequest<IResult<Guid>>
{
    public string Title { get; set; }

    public string Description { get; set; }

    public string Prefix { get; set; }

    public Guid TemplateId { get; set; }

    public int Version { get; set; }

    public int? MatchId { get; set; }

    public TimeSpan? SyncDueDateFromMatchWithOffset { get; set; }

    public DateTime? FixedDueDateUTC { get; set; }

    public bool AutoSubmit { get; set; }
}
