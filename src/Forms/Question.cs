using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Rules;
using Welvevex.Matchreporting.Core.Enums;
using Welvevex.Matchreporting.Forms.Fields;
using Welvevex.Matchreporting.Forms.FieldSets;

namespace Welvevex.Matchreporting.Forms;

/// <summary>
/// A question as reporters answer it: its fields in order, how its rows are laid out, and the
/// template's validation and invisibility rules over its fields.
/// </summary>
public class Question
{
    public Guid QuestionId { get; set; }

    public string Text { get; set; }

    public string? Description { get; set; }

    public bool EnableTeamRatingReview { get; set; }

    public int ShowNPreviousAnswers { get; set; }

    public TargetMatch PreviousAnswersTarget { get; set; }

    public List<Field> Fields { get; set; } = new();

    public FieldSet FieldSet { get; set; } = new SimpleFieldSet();

    public List<ValidationRuleModel> ValidationRules { get; set; } = new();

    public List<InvisibilityRuleModel> InvisibilityRules { get; set; } = new();
}
