using MediatR;
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Models;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Core.Enums;

namespace Welvevex.Matchreporting.Application.Features.Administration.Reports.Commands;

/// <summary>Gives one person a level of access to a report; the stored entry comes back.</summary>
public class GiveAccessToPersonCommand : IRequest<IResult<AccessEntry>>
{
    public Guid ReportId { get; set; }

    public int PersonId { get; set; }

    public string Description { get; set; }

    public AccessPolicy Access { get; set; }
}

/// <summary>
/// Gives everyone holding a role in the report's match a level of access; the stored entry comes
/// back.
/// </summary>
public class GiveAccessToRoleCommand : IRequest<IResult<AccessEntry>>
{
    public Guid ReportId { get; set; }

    public MatchRole Role { get; set; }

    public string Description { get; set; }

    public AccessPolicy Access { get; set; }
}
