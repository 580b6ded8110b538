// Stand-in for the backend: a question's answers in earlier matches. For a question with
// ShowNPreviousAnswers N, the target team is the report's match's home or away team
// (PreviousAnswersTarget); its earlier matches (kick-off before this match's, the team at home or
// away) that have a report made from the same template holding the question count, the N latest
// of them, newest first, each with that report's rows of the question (the newest report of the
// match when there are several).
using MediatR;
using Welvevex.Matchreporting.Application.Features.Models;
using Welvevex.Matchreporting.Application.Features.Reporting.Queries;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Core.Enums;
using Welvevex.Matchreporting.Forms;
using Welvevex.Matchreporting.Stubs.Server.Identity;
using Welvevex.Matchreporting.Stubs.Server.Store;

namespace Welvevex.Matchreporting.Stubs.Server.Handlers.Reporting;

public class GetPreviousQuestionAnswersByIdHandler : ReportHandlerBase, IRequestHandler<GetPreviousQuestionAnswersByIdQuery, IResult<PreviousQuestionAnswersResponse>>
{
    public GetPreviousQuestionAnswersByIdHandler(StubStore store, StandInUser user) : base(store, user) { }

    public Task<IResult<PreviousQuestionAnswersResponse>> Handle(GetPreviousQuestionAnswersByIdQuery request, CancellationToken cancellationToken)
    {
        lock (Store.Sync)
        {
            ReportEntity? report = Find(request.ReportId, AccessPolicy.Read, out string message);
            Question? question = report?.FindQuestion(request.QuestionId);
            if (report is null || question is null)
            {
                return Task.FromResult<IResult<PreviousQuestionAnswersResponse>>(
                    Result<PreviousQuestionAnswersResponse>.Fail(report is null ? message : $"Question {request.QuestionId} was not found."));
            }
            MatchModel? match = Store.FindMatch(report.MatchId)?.Match;
            string? teamId = question.PreviousAnswersTarget == TargetMatch.Home ? match?.HomeTeam.Id : match?.AwayTeam.Id;
            List<PreviousAnswerResponseItem> items = new();
            if (match?.DateUTC is DateTime kickOff && question.ShowNPreviousAnswers > 0)
            {
                items = Store.Matches
                    .Select(m => m.Match)
                    .Where(m => m.DateUTC < kickOff && (m.HomeTeam.Id == teamId || m.AwayTeam.Id == teamId))
                    .Select(m => (Match: m, Report: Store.Reports
                        .Where(r => r.MatchId == m.MatchId && r.TemplateId == report.TemplateId && r.FindQuestion(question.QuestionId) is not null)
                        .OrderByDescending(r => r.CreatedUTC)
                        .FirstOrDefault()))
                    .Where(m => m.Report is not null)
                    .OrderByDescending(m => m.Match.DateUTC)
                    .Take(question.ShowNPreviousAnswers)
                    .Select(m => new PreviousAnswerResponseItem
                    {
                        Match = m.Match,
                        Answers = m.Report!.AnswersOf(question.QuestionId)
                            .Select(a => new AnswerResponseItem { AnswerId = a.AnswerId, Data = a.Row.DeepCopy() })
                            .ToList()
                    })
                    .ToList();
            }
            return Task.FromResult<IResult<PreviousQuestionAnswersResponse>>(
                Result<PreviousQuestionAnswersResponse>.Success(new PreviousQuestionAnswersResponse { PreviousReports = items }));
        }
    }
}
