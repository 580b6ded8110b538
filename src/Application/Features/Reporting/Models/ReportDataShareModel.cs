using Welvevex.Matchreporting.Forms;

namespace Welvevex.Matchreporting.Application.Features.Reporting.Models;

/// <summary>A question of another report of the same match, shown read-only beside a question.</summary>
public class ReportDataShareModel
{
    public Guid SharedReportId { get; set; }

    public string SharedReportTitle { get; set; }

    public Question SharedQuestion { get; set; }
}
