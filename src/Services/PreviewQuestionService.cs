/*
 * Implements the question service interface with no backend, so question forms can be used without
 * stored data. The load methods return empty sequences, and the answer methods echo their input
 * back through the same AnswerAdded, AnswerUpdated and AnswerDeleted events that the real service
 * raises. A host that subscribes to these events therefore sees answers added, edited and removed
 * only in memory, and nothing is kept between loads.
 */
using Microsoft.AspNetCore.Components.Forms;
using Welvevex.Matchreporting.Application.Features.Reporting.Commands;
using Welvevex.Matchreporting.Application.Features.Reporting.Models;
using Welvevex.Matchreporting.Application.Features.Reporting.Queries;
using Welvevex.Matchreporting.Forms;
using Welvevex.Matchreporting.Forms.Fields;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Welvevex.Matchreporting.Client.Services
{
    public class PreviewQuestionService : IQuestionService
    {
        public PreviewQuestionService(Question question)
        {
            Question = question;
        }
        public Question Question { get; }

        public event EventHandler<AnswerResponseItem>? AnswerAdded;
        public event EventHandler<AnswerResponseItem>? AnswerUpdated;
        public event EventHandler<Guid>? AnswerDeleted;

        public async Task<IEnumerable<AnswerResponseItem>> LoadAnswers(CancellationToken cancellationToken = default)
        {
            return await Task.FromResult(Enumerable.Empty<AnswerResponseItem>());
        }

        public async Task<AnswerResponseItem?> SaveAnswer(Guid? answerId, AnswerRowModel answerRowModel, CancellationToken cancellationToken = default)
        {
            // A new answer (answerId null) gets a freshly generated id, and an existing id is kept
            // as given; the row model is passed through unchanged as Data.
            var result = new AnswerResponseItem { AnswerId = answerId ?? Guid.NewGuid(), Data = answerRowModel };

            // The event is chosen from the caller's argument, not from result.AnswerId, because
            // result.AnswerId is never null after the line above.
            if (answerId is null)
            {
                AnswerAdded?.Invoke(this, result);
            }
            else if (answerId is not null)
            {
                AnswerUpdated?.Invoke(this, result);
            }

            return await Task.FromResult(result);
        }

        public async Task DeleteAnswer(Guid answerId, CancellationToken cancellationToken = default)
        {
            // Raised for any id, known or not, since no answers are stored here to check against.
            AnswerDeleted?.Invoke(this, answerId);
            await Task.CompletedTask;
        }

        public async Task<CreateNewFileSASResponse> CreateUploadSAS(FileField field, IBrowserFile browserFile, CancellationToken cancellationToken = default)
        {
            return await Task.FromResult<CreateNewFileSASResponse>(null!);
        }

        public Task<IEnumerable<PreviousAnswerResponseItem>> LoadPreviousAnswers(CancellationToken cancellationToken = default)
        {
            throw new NotImplementedException();
        }

        public Task<IEnumerable<ReviewRowResponse>> LoadReviews(CancellationToken cancellationToken = default)
        {
            // Reviews load as an empty sequence, so no review rows are shown for this question.
            return Task.FromResult(Enumerable.Empty<ReviewRowResponse>());
        }

        public Task<ReviewRowResponse> SaveReview(Guid answerId, ReviewModel review, CancellationToken cancellationToken = default)
        {
            throw new NotImplementedException();
        }
    }
}
