using MediatR;
using Welvevex.Matchreporting.Application.Features.Reporting.Models;
using Welvevex.Matchreporting.Application.Wrapper;

namespace Welvevex.Matchreporting.Application.Features.Reporting.Queries;

/// <summary>The saved answer rows of one question of a report, in the order they were added.</summary>
public class GetQuestionAnswersByIdQuery : IRequest<IResult<QuestionAnswersResponse>>
{
    public Guid ReportId { get; set; }

    public Guid QuestionId { get; set; }
}

public class QuestionAnswersResponse
{
    public IEnumerable<AnswerResponseItem>? Rows { get; set; }
}

public class AnswerResponseItem
{
    public Guid AnswerId { get; set; }

    public AnswerRowModel Data { get; set; }
}
