using MediatR;
using Welvevex.Matchreporting.Application.Wrapper;

namespace Welvevex.Matchreporting.Application.Features.Administration.Templates.Commands;

/// <summary>Deletes a template and its snapshots.</summary>
public class DeleteTemplateCommand : IRequest<IResult>
{
    public Guid TemplateId { get; set; }
}
