// Stand-in for the backend: the reports, made by hand or by automation runs (ReportFactory).
namespace Welvevex.Matchreporting.Stubs.Server.Store;

public partial class StubStore
{
    /// <summary>Every report; read and change it under Sync.</summary>
    public List<ReportEntity> Reports { get; } = new();

    /// <summary>The report, or null; read it under Sync.</summary>
    public ReportEntity? FindReport(Guid reportId) => Reports.FirstOrDefault(r => r.ReportId == reportId);
}
