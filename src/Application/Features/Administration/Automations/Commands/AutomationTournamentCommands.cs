using MediatR;
using Welvevex.Matchreporting.Application.Features.Administration.Automations.Models;
using Welvevex.Matchreporting.Application.Wrapper;

namespace Welvevex.Matchreporting.Application.Features.Administration.Automations.Commands;

/// <summary>Links a tournament of the match data; the linked tournament comes back.</summary>
public class AddTournamentCommand : IRequest<IResult<TournamentResponseItem>>
{
    public Guid AutomationId { get; set; }

    public string TournamentId { get; set; }
}

public class RemoveTournamentCommand : IRequest<IResult>
{
    public Guid AutomationId { get; set; }

    public string TournamentId { get; set; }
}

/// <summary>
/// Adds a data share that every report of a run gets; the stored share, with its texts, comes
/// back.
/// </summary>
public class AddDataShareCommand : IRequest<IResult<DataShareResponseItem>>
{
    public Guid AutomationId { get; set; }

    public Guid SourceTemplateId { get; set; }

    public int SourceVersion { get; set; }

    public Guid SourceQuestionId { get; set; }

    /// <summary>The question of the automation's snapshot the shared answers show at; null for none.</summary>
    public Guid? QuestionId { get; set; }
}

/// <summary>Removes the data share with all four ids.</summary>
public class RemoveDataShareCommand : IRequest<IResult>
{
    public Guid AutomationId { get; set; }

    public Guid? QuestionId { get; set; }

    public Guid SourceTemplateId { get; set; }

    public int SourceVersion { get; set; }

    public Guid SourceQuestionId { get; set; }
}
