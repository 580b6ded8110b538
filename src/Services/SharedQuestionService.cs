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

namespace Welvevex.Matchreporting.Client.Services
{
    /// <summary>
    /// Serves one question of one report; answers are loaded once through the mediator and kept for
    /// the life of this instance.
    /// </summary>
    public class SharedQuestionService : IQuestionService
    {
        private readonly IMediator _mediator;
        private readonly Guid _reportId;
        private IEnumerable<AnswerResponseItem> _answers;

        public SharedQuestionService(IMediator mediator, Guid reportId, Question question)
        {
            _mediator = mediator;
            _reportId = reportId;
            Question = question;
        }

        public Question Question { get; }

        /// <summary>
        /// Subscribers are never stored here, so handlers attached to these events are never
        /// raised.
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
            // A successful load is cached, so later calls never see answers added after it; an
            // empty list also counts as loaded.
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
                    // Null rows become an empty sequence, so a successful but empty response is
                    // still cached.
                    _answers = response.Data.Rows ?? Enumerable.Empty<AnswerResponseItem>();
                    return _answers;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
            // Failure and exceptions return an empty sequence without caching, so the next call
            // queries again.
            return Enumerable.Empty<AnswerResponseItem>();
        }
    }
}
