// Stand-in for the backend: the team-rating reviews of a question's answer rows. Anyone who reads
// the report reads them; only a reviewer (CanReview, level Full) saves one, on a saved row of a
// question with EnableTeamRatingReview in a report not closed. A review makes a submitted report
// InReview.
using MediatR;
using Welvevex.Matchreporting.Application.Features.Reporting.Commands;
using Welvevex.Matchreporting.Application.Features.Reporting.Queries;
using Welvevex.Matchreporting.Application.Features.Reporting.Validators;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Core.Enums;
using Welvevex.Matchreporting.Forms;
using Welvevex.Matchreporting.Stubs.Server.Identity;
using Welvevex.Matchreporting.Stubs.Server.Store;

namespace Welvevex.Matchreporting.Stubs.Server.Handlers.Reporting;

public class GetQuestionReviewByIdHandler : ReportHandlerBase, IRequestHandler<GetQuestionReviewByIdQuery, IResult<QuestionReviewResponse>>
{
    public GetQuestionReviewByIdHandler(StubStore store, StandInUser user) : base(store, user) { }

    public Task<IResult<QuestionReviewResponse>> Handle(GetQuestionReviewByIdQuery request, CancellationToken cancellationToken)
    {
        lock (Store.Sync)
        {
            ReportEntity? report = Find(request.ReportId, AccessPolicy.Read, out string message);
            if (report is null)
            {
                return Task.FromResult<IResult<QuestionReviewResponse>>(Result<QuestionReviewResponse>.Fail(message));
            }
            QuestionReviewResponse response = new()
            {
                Rows = report.AnswersOf(request.QuestionId)
                    .Where(answer => report.Reviews.ContainsKey(answer.AnswerId))
                    .Select(answer => new ReviewRowResponse { AnswerId = answer.AnswerId, Data = report.Reviews[answer.AnswerId].DeepCopy() })
                    .ToList()
            };
            return Task.FromResult<IResult<QuestionReviewResponse>>(Result<QuestionReviewResponse>.Success(response));
        }
    }
}

public class ReviewQuestionHandler : ReportHandlerBase, IRequestHandler<ReviewQuestionCommand, IResult<ReviewRowResponse>>
{
    public ReviewQuestionHandler(StubStore store, StandInUser user) : base(store, user) { }

    public Task<IResult<ReviewRowResponse>> Handle(ReviewQuestionCommand request, CancellationToken cancellationToken)
        => Task.FromResult(Review(request));

    private IResult<ReviewRowResponse> Review(ReviewQuestionCommand request)
    {
        lock (Store.Sync)
        {
            ReportEntity? report = Find(request.ReportId, AccessPolicy.Read, out string message);
            if (report is null)
            {
                return Result<ReviewRowResponse>.Fail(message);
            }
            if (!ReportAccess.Permissions(Store, report, User).CanReview)
            {
                return Result<ReviewRowResponse>.Fail("You may not review this report.");
            }
            Question? question = report.FindQuestion(request.QuestionId);
            if (question is not { EnableTeamRatingReview: true })
            {
                return Result<ReviewRowResponse>.Fail($"Question {request.QuestionId} takes no reviews.");
            }
            if (!report.AnswersOf(question.QuestionId).Any(a => a.AnswerId == request.AnswerId))
            {
                return Result<ReviewRowResponse>.Fail($"Answer {request.AnswerId} was not found.");
            }
            if (report.Status == ReportStatus.Closed)
            {
                return Result<ReviewRowResponse>.Fail("A closed report cannot be reviewed.");
            }
            var validation = new ReviewModelValidator().Validate(request.Review ?? new());
            if (!validation.IsValid)
            {
                return Result<ReviewRowResponse>.Fail(validation.Errors.Select(e => e.ErrorMessage).ToArray());
            }
            report.Reviews[request.AnswerId] = request.Review!.DeepCopy();
            if (report.Status == ReportStatus.Submitted)
            {
                report.Status = ReportStatus.InReview;
            }
            return Result<ReviewRowResponse>.Success(new ReviewRowResponse { AnswerId = request.AnswerId, Data = request.Review.DeepCopy() });
        }
    }
}
