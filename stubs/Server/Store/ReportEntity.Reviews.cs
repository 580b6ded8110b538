// Stand-in for the backend: the reviews of a report's answer rows, one per saved row. Read and
// change under StubStore.Sync.
using Welvevex.Matchreporting.Application.Features.Reporting.Models;

namespace Welvevex.Matchreporting.Stubs.Server.Store;

public partial class ReportEntity
{
    /// <summary>The review per AnswerId.</summary>
    public Dictionary<Guid, ReviewModel> Reviews { get; } = new();
}
