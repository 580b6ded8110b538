using MediatR;
using Welvevex.Matchreporting.Application.Features.Reporting.Models;
using Welvevex.Matchreporting.Application.Features.Reporting.Queries;
using Welvevex.Matchreporting.Application.Wrapper;

namespace Welvevex.Matchreporting.Application.Features.Reporting.Commands;

/// <summary>Saves one answer row of a question: a new row when AnswerId is null, else that row.</summary>
public class AddOrEditAnswerCommand : IRequest<IResult<AnswerResponseItem>>
{
    public Guid ReportId { get; set; }

    public Guid QuestionId { get; set; }

    public Guid? AnswerId { get; set; }

    public AnswerRowModel Answer { get; set; }
}

public class DeleteAnswerCommand : IRequest<IResult>
{
    public Guid ReportId { get; set; }

    public Guid QuestionId { get; set; }

    public Guid AnswerId { get; set; }
}
