using MediatR;
using Welvevex.Matchreporting.Application.Features.Administration.Automations.Models;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Core.Enums;

namespace Welvevex.Matchreporting.Application.Features.Administration.Automations.Commands;

/// <summary>Gives one person a level on every report of a run; the entry comes back.</summary>
public class GiveAccessToPersonCommand : IRequest<IResult<AccessResponseItem>>
{
    public Guid AutomationId { get; set; }

    public int PersonId { get; set; }

    public string Description { get; set; }

    public AccessPolicy Access { get; set; }
}

/// <summary>Gives everyone holding the role in a report's match a level; the entry comes back.</summary>
public class GiveAccessToRoleCommand : IRequest<IResult<AccessResponseItem>>
{
    public Guid AutomationId { get; set; }

    public MatchRole Role { get; set; }

    public string Description { get; set; }

    public AccessPolicy Access { get; set; }
}

/// <summary>Removes the person's entries with this level.</summary>
public class RevokeAccessFromPersonCommand : IRequest<IResult>
{
    public Guid AutomationId { get; set; }

    public int PersonId { get; set; }

    public AccessPolicy Access { get; set; }
}

/// <summary>Removes the role's entries with this level; personal entries stay.</summary>
public class RevokeAccessFromRoleCommand : IRequest<IResult>
{
    public Guid AutomationId { get; set; }

    public MatchRole Role { get; set; }

    public AccessPolicy Access { get; set; }
}
