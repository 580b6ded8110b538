using MediatR;
using Welvevex.Matchreporting.Application.Wrapper;

namespace Welvevex.Matchreporting.Application.Features.Administration.Automations.Commands;

/// <summary>
/// What a run makes each report with: the snapshot, when it is listed and due, and whether it is
/// submitted at its due date. Exactly one due-date source is set.
/// </summary>
public interface IAutomationOptions
{
    Guid TemplateId { get; }

    int Version { get; }

    /// <summary>A report is listed for its users from this many days before its due date.</summary>
    int PublishDaysBeforeDueDate { get; }

    /// <summary>Due date = the match's date plus this offset.</summary>
    TimeSpan? SyncDueDateFromMatchWithOffset { get; }

    DateTime? FixedDueDateUTC { get; }

    bool AutoSubmit { get; }
}

/// <summary>Creates an automation from a snapshot; its new id comes back.</summary>
public class CreateAutomationCommand : IRequest<IResult<Guid>>, IAutomationOptions
{
    public string Name { get; set; }

    public string Description { get; set; }

    public Guid TemplateId { get; set; }

    public int Version { get; set; }

    public int PublishDaysBeforeDueDate { get; set; }

    public TimeSpan? SyncDueDateFromMatchWithOffset { get; set; }

    public DateTime? FixedDueDateUTC { get; set; }

    public bool AutoSubmit { get; set; }
}

/// <summary>Deletes an automation; the reports it made stay.</summary>
public class DeleteAutomationCommand : IRequest<IResult>
{
    public Guid AutomationId { get; set; }
}

/// <summary>
/// Runs an automation: every match of its tournaments that has no report from it yet gets one.
/// The messages say how many were created and how many existed.
/// </summary>
public class ExecuteAutomationCommand : IRequest<IResult>
{
    public Guid AutomationId { get; set; }
}

public class ChangeDescriptionCommand : IRequest<IResult>
{
    public Guid AutomationId { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }
}

/// <summary>Replaces all options; reports already made keep theirs.</summary>
public class UpdateAutomationOptionsCommand : IRequest<IResult>, IAutomationOptions
{
    public Guid AutomationId { get; set; }

    public Guid TemplateId { get; set; }

    public int Version { get; set; }

    public int PublishDaysBeforeDueDate { get; set; }

    public TimeSpan? SyncDueDateFromMatchWithOffset { get; set; }

    public DateTime? FixedDueDateUTC { get; set; }

    public bool AutoSubmit { get; set; }
}
