using MediatR;
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Models;
using Welvevex.Matchreporting.Application.Wrapper;

namespace Welvevex.Matchreporting.Application.Features.Administration.Reports.Commands;

/// <summary>Replaces a report's options; its due date follows them.</summary>
public class SetOptionsCommand : IRequest<IResult>
{
    public Guid ReportId { get; set; }

    public ReportOptions Options { get; set; } = new();
}
