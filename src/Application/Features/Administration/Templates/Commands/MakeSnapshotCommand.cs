using MediatR;
using Welvevex.Matchreporting.Application.Wrapper;

namespace Welvevex.Matchreporting.Application.Features.Administration.Templates.Commands;

/// <summary>
/// Copies the stored template's form into its next snapshot version (1 first), which comes back.
/// A title, description or prefix left null is taken from the template.
/// </summary>
public class MakeSnapshotCommand : IRequest<IResult<int>>
{
    public Guid TemplateId { get; set; }

    public string Title { get; set; }

    public string Description { get; set; }

    public string Prefix { get; set; }
}
