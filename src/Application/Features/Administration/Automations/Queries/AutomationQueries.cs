using MediatR;
using Welvevex.Matchreporting.Application.Features.Administration.Automations.Models;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Application.Wrapper;

namespace Welvevex.Matchreporting.Application.Features.Administration.Automations.Queries;

/// <summary>
/// One zero-based page of automations. OrderBy labels: Name, Description. A blank SearchString
/// means no filter; otherwise the name or description must contain it.
/// </summary>
public class GetPagedAutomationQuery : IRequest<PaginatedResult<AutomationResponseItem>>
{
    public int PageNumber { get; set; }

    public int PageSize { get; set; }

    public string[] OrderBy { get; set; } = Array.Empty<string>();

    public string SearchString { get; set; }
}

public class AutomationResponseItem
{
    public Guid AutomationId { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }
}

public class GetAutomationByIdQuery : IRequest<IResult<GetAutomationByIdResponse>>
{
    public Guid AutomationId { get; set; }
}

/// <summary>An automation with its options, tournaments, data shares and access list.</summary>
public class GetAutomationByIdResponse
{
    public Guid AutomationId { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public Guid TemplateId { get; set; }

    public int Version { get; set; }

    public string SnapshotTitle { get; set; }

    /// <summary>The snapshot's form: the questions a data share can show at.</summary>
    public FormModel SnapshotForm { get; set; } = new();

    public int PublishDaysBeforeDueDate { get; set; }

    public TimeSpan? SyncDueDateFromMatchWithOffset { get; set; }

    public DateTime? FixedDueDateUTC { get; set; }

    public bool AutoSubmit { get; set; }

    public List<TournamentResponseItem> Tournaments { get; set; } = new();

    public List<DataShareResponseItem> DataShares { get; set; } = new();

    public List<AccessResponseItem> AccessList { get; set; } = new();
}

/// <summary>Every tournament of the match data.</summary>
public class GetTournamentsLookupQuery : IRequest<IResult<IEnumerable<TournamentResponseItem>>>
{
}
