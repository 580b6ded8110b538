// Stand-in for the backend: a report as the backend stores it. Other areas add their own parts of
// this class (the answers: ReportEntity.Answers.cs).
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Models;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Core.Enums;

namespace Welvevex.Matchreporting.Stubs.Server.Store;

public partial class ReportEntity
{
    public Guid ReportId { get; set; }

    public string Title { get; set; } = "";

    public string? Description { get; set; }

    public string? Prefix { get; set; }

    /// <summary>The match in the match data (StubStore.FindMatch).</summary>
    public int MatchId { get; set; }

    /// <summary>The snapshot the report was made from.</summary>
    public Guid TemplateId { get; set; }

    public int Version { get; set; }

    /// <summary>The snapshot's title when the report was made.</summary>
    public string SnapshotTitle { get; set; } = "";

    /// <summary>
    /// A copy of the snapshot's form: its sections and template questions as the snapshot holds
    /// them. The runtime Forms questions are mapped from it when the report is loaded.
    /// </summary>
    public FormModel Form { get; set; } = new();

    public ReportStatus Status { get; set; } = ReportStatus.InProgress;

    /// <summary>Computed from Options when created or when the options change (ReportFactory.DueDate).</summary>
    public DateTime DueDateUTC { get; set; }

    public ReportOptions Options { get; set; } = new();

    public List<AccessEntry> AccessList { get; set; } = new();

    public List<DataShareModel> DataShares { get; set; } = new();

    /// <summary>The automation whose run made the report; null when made by hand.</summary>
    public Guid? AutomationId { get; set; }

    public DateTime CreatedUTC { get; set; }
}
