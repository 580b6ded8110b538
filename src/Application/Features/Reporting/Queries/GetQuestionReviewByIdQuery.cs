using MediatR;
using Welvevex.Matchreporting.Application.Features.Reporting.Models;
using Welvevex.Matchreporting.Application.Wrapper;

namespace Welvevex.Matchreporting.Application.Features.Reporting.Queries;

/// <summary>The reviews of the saved answer rows of one question of a report.</summary>
public class GetQuestionReviewByIdQuery : IRequest<IResult<QuestionReviewResponse>>
{
    public Guid ReportId { get; set; }

    public Guid QuestionId { get; set; }
}

public class QuestionReviewResponse
{
    public IEnumerable<ReviewRowResponse>? Rows { get; set; }
}

public class ReviewRowResponse
{
    public Guid AnswerId { get; set; }

    public ReviewModel Data { get; set; }
}
