using System.Runtime.CompilerServices;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Client.Services;

namespace Welvevex.Matchreporting.Client.Shared.Administration.Templates;

public partial class FormView
{
    /// <summary>
    /// One in-memory service per shown template question, kept while that question object lives;
    /// an edited question is a new object and gets a new preview.
    /// </summary>
    private readonly ConditionalWeakTable<QuestionModel, PreviewQuestionService> _previews = new();

    private PreviewQuestionService Preview(SectionModel section, QuestionModel question)
        => _previews.GetValue(question, q => new PreviewQuestionService(q.ToFormQuestion(section.FieldSet)));
}
