using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Predicates;

namespace Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Rules;

/// <summary>The fields in InvalidFields show ErrorMessage unless ValidWhen holds.</summary>
public class ValidationRuleModel
{
    public string ErrorMessage { get; set; }

    public List<Guid> InvalidFields { get; set; } = new();

    /// <summary>Null on a new rule until a predicate is added.</summary>
    public PredicateModel ValidWhen { get; set; }

    public ValidationRuleModel DeepCopy() => TemplateJson.Copy(this);
}

/// <summary>The fields in InvisibleFields are hidden while InvisibleWhen holds.</summary>
public class InvisibilityRuleModel
{
    public List<Guid> InvisibleFields { get; set; } = new();

    /// <summary>Null on a new rule until a predicate is added.</summary>
    public PredicateModel InvisibleWhen { get; set; }

    public InvisibilityRuleModel DeepCopy() => TemplateJson.Copy(this);
}
