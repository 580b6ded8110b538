/*
 * Turns each question-level operation into a MediatR request that carries the report id and
 * question id fixed at construction. The load methods turn any exception or unsuccessful response
 * into an empty sequence, and the save methods turn them into null. DeleteAnswer also swallows
 * both kinds of failure. The answer events fire only after a successful response, so a
 * subscriber's rows follow only the changes the handler confirmed. CreateUploadSAS is the one
 * method that surfaces failure, by throwing.
 */
using MediatR;
using Microsoft.AspNetCore.Components.Forms;
using Welvevex.Matchreporting.Application.Features.Reporting.Commands;
using Welvevex.Matchreporting.Application.Features.Reporting.Models;
using Welvevex.Matchreporting.Application.Features.Reporting.Queries;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Client.Infrastructure.Exceptions;
using Welvevex.Matchreporting.Forms;
using Welvevex.Matchreporting.Forms.Fields;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Welvevex.Matchreporting.Client.Services
{
    public class QuestionService : IQuestionService
    {
        private readonly IMediator _mediator;
        /// <summary>
        /// Paired with Question.QuestionId in every request, so one instance serves exactly one
        /// question of one report.
        /// </summary>
        private readonly Guid _reportId;

        public QuestionService(IMediator mediator, Guid reportId, Question question)
        {
            _mediator = mediator;
            _reportId = reportId;
            Question = question;
        }

        public event EventHandler<AnswerResponseItem>? AnswerAdded;
        public event EventHandler<AnswerResponseItem>? AnswerUpdated;
        public event EventHandler<Guid>? AnswerDeleted;

        public Question Question { get; }

        public async Task<IEnumerable<AnswerResponseItem>> LoadAnswers(CancellationToken cancellationToken = default)
        {
            try
            {
                var request = new GetQuestionAnswersByIdQuery { ReportId = _reportId, QuestionId = Question.QuestionId };

                var response = await _mediator.Send(request, cancellationToken);

                // An unsuccessful response falls through to the empty result below, and a
                // successful one with null Rows also yields an empty sequence, so callers never
                // get null.
                if (response.Succeeded)
                {
                    return response.Data.Rows ?? Enumerable.Empty<AnswerResponseItem>();
                }
            }
            catch (Exception ex)
            {
                // catch (Exception) also catches OperationCanceledException, so a cancelled load
                // returns an empty sequence instead of throwing.
                Console.Error.WriteLine(ex);
            }

            return Enumerable.Empty<AnswerResponseItem>();
        }

        public async Task<AnswerResponseItem?> SaveAnswer(Guid? answerId, AnswerRowModel answerRowModel, CancellationToken cancellationToken = default)
        {
            try
            {
                // A null AnswerId asks the handler to add a row, and a set AnswerId asks it to
                // edit that row.
                var response = await _mediator.Send(new AddOrEditAnswerCommand
                {
                    ReportId = _reportId,
                    QuestionId = Question.QuestionId,
                    AnswerId = answerId,
                    Answer = answerRowModel
                }, cancellationToken);

                if (response.Succeeded)
                {
                    // Added or updated is decided by the caller's answerId, while subscribers
                    // receive the handler's response.Data, which carries the saved row and its id.
                    if (answerId is null)
                    {
                        AnswerAdded?.Invoke(this, response.Data);
                    }
                    else if (answerId is not null)
                    {
                        AnswerUpdated?.Invoke(this, response.Data);
                    }

                    return response.Data;
                }
            }
            catch (Exception ex)
            {
                // Only the message is written and null is returned, so callers cannot tell a
                // thrown error from an unsuccessful response.
                Console.WriteLine("Error row was not saved. " + ex.Message);
            }

            return null;
        }

        public async Task DeleteAnswer(Guid answerId, CancellationToken cancellationToken = default)
        {
            try
            {
                var response = await _mediator.Send(new DeleteAnswerCommand 
                { 
                    AnswerId = answerId,
                    QuestionId = Question.QuestionId,
                    ReportId = _reportId,
                }, cancellationToken);
                // AnswerDeleted fires only when the handler reports success, so a failed delete
                // leaves subscribers' rows untouched.
                if (response.Succeeded)
                {
                    AnswerDeleted?.Invoke(this, answerId);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error row was not deleted. " + ex.Message);
            }
        }

        public async Task<CreateNewFileSASResponse> CreateUploadSAS(FileField field, IBrowserFile browserFile, CancellationToken cancellationToken = default)
        {
            // Unlike the other methods there is no try/catch here: a failed Send propagates to the
            // caller, and an unsuccessful response becomes an APICallException. The
            // browser-reported content type, name and size are copied into the command as given.
            var request = new CreateNewFileSASCommand
            {
                ReportId = _reportId,
                QuestionId = Question.QuestionId,
                FieldId = field.FieldId,
                ContentType = browserFile.ContentType,
                UntrustedFilename = browserFile.Name,
                Size = browserFile.Size
            };

            var response = await _mediator.Send(request, cancellationToken);

            if (!response.Succeeded)
            {
                throw new APICallException(response, null);
            }

            return response.Data;
        }

        public async Task<IEnumerable<PreviousAnswerResponseItem>> LoadPreviousAnswers(CancellationToken cancellationToken = default)
        {
            try
            {
                var request = new GetPreviousQuestionAnswersByIdQuery { ReportId = _reportId, QuestionId = Question.QuestionId };

                var response = await _mediator.Send(request, cancellationToken);

                if (response.Succeeded)
                {
                    // A successful response with null PreviousReports still yields an empty
                    // sequence.
                    return response.Data.PreviousReports ?? Enumerable.Empty<PreviousAnswerResponseItem>();
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }

            return Enumerable.Empty<PreviousAnswerResponseItem>();
        }

        public async Task<IEnumerable<ReviewRowResponse>> LoadReviews(CancellationToken cancellationToken = default)
        {
            try
            {
                var request = new GetQuestionReviewByIdQuery { ReportId = _reportId, QuestionId = Question.QuestionId };

                var response = await _mediator.Send(request, cancellationToken);

                if (response.Succeeded)
                {
                    // Same rule as LoadAnswers: failure, an exception or null Rows all give an
                    // empty sequence.
                    return response.Data.Rows ?? Enumerable.Empty<ReviewRowResponse>();
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }

            return Enumerable.Empty<ReviewRowResponse>();
        }

        /// <summary>
        /// Raises no event. It returns the saved review row, or null after any failure.
        /// </summary>
        public async Task<ReviewRowResponse?> SaveReview(Guid answerId, ReviewModel review, CancellationToken cancellationToken = default)
        {
            try
            {
                var response = await _mediator.Send(new ReviewQuestionCommand
                {
                    ReportId = _reportId,
                    QuestionId = Question.QuestionId,
                    AnswerId = answerId,
                    Review = review
                }, cancellationToken);

                if (response.Succeeded)
                {
                    return response.Data;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error row was not saved. " + ex.Message);
            }

            return null;
        }
    }
}
