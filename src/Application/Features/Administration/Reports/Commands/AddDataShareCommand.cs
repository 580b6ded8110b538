using MediatR;
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Models;
using Welvevex.Matchreporting.Application.Wrapper;

namespace Welvevex.Matchreporting.Application.Features.Administration.Reports.Commands;

/// <summary>Adds a data share to a report; the stored share, with its texts, comes back.</summary>
public class AddDataShareCommand : IRequest<IResult<DataShareModel>>
{
    public Guid ReportId { get; set; }

    public Guid SourceTemplateId { get; set; }

    public int SourceVersion { get; set; }

    public Guid SourceQuestionId { get; set; }

    /// <summary>The question of this report the shared answers show at; null for none.</summary>
    public Guid? QuestionId { get; set; }
}
