using MediatR;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Application.Wrapper;

namespace Welvevex.Matchreporting.Application.Features.Administration.Templates.Commands;

/// <summary>
/// Creates a template when TemplateId is null (the new id comes back), else replaces the stored
/// one. Two commands are equal when all their values, the whole form included, are equal.
/// </summary>
public class CreateOrEditTemplateCommand : IRequest<IResult<Guid>>
{
    public Guid? TemplateId { get; set; }

    public string Title { get; set; }

    public string Description { get; set; }

    public string Prefix { get; set; }

    public FormModel Form { get; set; }

    public CreateOrEditTemplateCommand DeepCopy() => TemplateJson.Copy(this);

    public static bool operator ==(CreateOrEditTemplateCommand left, CreateOrEditTemplateCommand right) => TemplateJson.SameValue(left, right);

    public static bool operator !=(CreateOrEditTemplateCommand left, CreateOrEditTemplateCommand right) => !(left == right);

    public override bool Equals(object obj) => obj is CreateOrEditTemplateCommand other && this == other;

    public override int GetHashCode() => HashCode.Combine(TemplateId, Title, Description, Prefix);
}
