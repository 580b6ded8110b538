/*
 * Gives read-only access to one question of a shared report through the same service contract used
 * for editable questions. Answers are fetched once through a mediator query and cached. Every
 * member that would save, delete, review or upload either does nothing, returns null or an empty
 * list, or, for uploads, throws. The change events accept subscriptions but drop them, so no
 * handler ever runs.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Welvevex.Matchreporting.Application.Features.Reporting.Models;
using Welvevex.Matchreporting.Application.Features.Reporting.Queries;
using Welvevex.Matchreporting.Application.Features.Reporting.Commands;
using Welvevex.Matchreporting.Forms.Fields;
using Welvevex.Matchreporting.Forms;
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components.Forms;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Client.Infrastructure.Exceptions;

namespace Welvevex.Matchreporting.Client.Services
{
    public class SharedQuestionService : IQuestionService
    {
        private readonly IMediator _mediator;
        /// <summary>
        /// Report and question are fixed at construction, so each instance serves exactly one
        /// question of one report.
        /// </summary>
        private readonly Guid _reportId;
        /// <summary>
        /// Null until the first successful load; afterwards it holds the cached rows that every
        /// later call returns.
        /// </summary>
        private IEnumerable<AnswerResponseItem> _answers;

        public SharedQuestionService(IMediator mediator, Guid reportId, Question question)
        {
            _mediator = mediator;
            _reportId = reportId;
            Question = question;
        }

        public Question Question { get; }

        /// <summary>
        /// Add and remove discard their handlers; since nothing in this class changes answers,
        /// there is nothing to announce.
        /// </summary>
        public event EventHandler<AnswerResponseItem> AnswerAdded
        {
            add { /* no-op */}
            remove {  /* no-op */}
        }

        public event EventHandler<AnswerResponseItem> AnswerUpdated
        {
            add {  /* no-op */}
            remove {  /* no-op */}
        }

        public event EventHandler<Guid> AnswerDeleted
        {
            add {  /* no-op */}
            remove {  /* no-op */}
        }

        public async Task<IEnumerable<AnswerResponseItem>> LoadAnswers(CancellationToken cancellationToken = default)
        {
            // A cached list short-circuits the query, so only the first successful load reaches
            // the mediator.
            if (_answers != null) return _answers;

            try
            {
                var response = await _mediator.Send(new GetQuestionAnswersByIdQuery
                {
                    ReportId = _reportId,
                    QuestionId = Question.QuestionId
                }, cancellationToken);
                if (response.Succeeded)
                {
                    // A successful response with null Rows is cached as an empty list, so that
                    // question is not queried again.
                    _answers = response.Data.Rows ?? Enumerable.Empty<AnswerResponseItem>();
                    return _answers;
                }
            }
            catch (Exception ex)
            {
                // Failures, including a cancelled token, are written to standard error and
                // swallowed; the empty result below is not cached, so the next call queries again.
                Console.Error.WriteLine(ex);
            }
            return Enumerable.Empty<AnswerResponseItem>();
        }

        // A shared question is shown read-only: nothing is saved, deleted, uploaded or reviewed
        // through it, and it shows no previous answers or reviews.

        public Task<AnswerResponseItem?> SaveAnswer(Guid? answerId, AnswerRowModel answerRowModel, CancellationToken cancellationToken = default)
            => Task.FromResult<AnswerResponseItem?>(null);

        /// <summary>
        /// Completes at once without sending anything, so the answer stays in place.
        /// </summary>
        public Task DeleteAnswer(Guid answerId, CancellationToken cancellationToken = default) => Task.CompletedTask;

        /// <summary>
        /// This method is not async, so the exception is thrown at the moment of the call, before
        /// any task exists to await.
        /// </summary>
        public Task<CreateNewFileSASResponse> CreateUploadSAS(FileField field, IBrowserFile browserFile, CancellationToken cancellationToken = default)
            => throw new APICallException(Result.Fail("A shared question is read-only."), null);

        public Task<IEnumerable<PreviousAnswerResponseItem>> LoadPreviousAnswers(CancellationToken cancellationToken = default)
            => Task.FromResult(Enumerable.Empty<PreviousAnswerResponseItem>());

        public Task<IEnumerable<ReviewRowResponse>> LoadReviews(CancellationToken cancellationToken = default)
            => Task.FromResult(Enumerable.Empty<ReviewRowResponse>());

        public Task<ReviewRowResponse?> SaveReview(Guid answerId, ReviewModel review, CancellationToken cancellationToken = default)
            => Task.FromResult<ReviewRowResponse?>(null);
    }
}
