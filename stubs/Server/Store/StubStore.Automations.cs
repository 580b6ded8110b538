// Stand-in for the backend: the automations. A run makes reports through ReportFactory.
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Models;
using Welvevex.Matchreporting.Application.Wrapper;
using IResult = Welvevex.Matchreporting.Application.Wrapper.IResult;

namespace Welvevex.Matchreporting.Stubs.Server.Store;

public class StoredAutomation
{
    public Guid AutomationId { get; set; }

    public string Name { get; set; } = "";

    public string? Description { get; set; }

    /// <summary>The snapshot every report of a run is made from.</summary>
    public Guid TemplateId { get; set; }

    public int Version { get; set; }

    public ReportOptions Options { get; set; } = new();

    public List<string> TournamentIds { get; } = new();

    public List<DataShareModel> DataShares { get; } = new();

    public List<AccessEntry> AccessList { get; } = new();
}

public partial class StubStore
{
    public Dictionary<Guid, StoredAutomation> Automations { get; } = new();

    /// <summary>
    /// Runs the change on the automation under Sync; a failed result when it does not exist.
    /// </summary>
    public TResult ChangeAutomation<TResult>(Guid automationId, Func<StoredAutomation, TResult> change, Func<string, TResult> fail)
    {
        lock (Sync)
        {
            return Automations.TryGetValue(automationId, out StoredAutomation? automation)
                ? change(automation)
                : fail("The automation does not exist.");
        }
    }

    public IResult ChangeAutomation(Guid automationId, Func<StoredAutomation, IResult> change)
        => ChangeAutomation(automationId, change, message => Result.Fail(message));
}
