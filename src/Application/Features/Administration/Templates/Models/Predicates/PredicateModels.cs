using System.Reflection;
using System.Text.Json.Serialization;

namespace Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Predicates;

/// <summary>
/// A condition over a question's answers, evaluated on the reporting side. The runtime type name
/// is a localizer key.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "$type")]
[JsonDerivedType(typeof(AllModel), "All")]
[JsonDerivedType(typeof(AnyModel), "Any")]
[JsonDerivedType(typeof(NotModel), "Not")]
[JsonDerivedType(typeof(EqualsValueModel), "Equals")]
[JsonDerivedType(typeof(GreaterThanValueModel), "GreaterThan")]
[JsonDerivedType(typeof(LesserThanValueModel), "LesserThan")]
[JsonDerivedType(typeof(NonEmptyModel), "NonEmpty")]
[JsonDerivedType(typeof(EmailModel), "Email")]
[JsonDerivedType(typeof(PhoneModel), "Phone")]
[JsonDerivedType(typeof(RegularExpressionModel), "RegularExpression")]
[JsonDerivedType(typeof(TrueModel), "True")]
[JsonDerivedType(typeof(FalseModel), "False")]
public abstract class PredicateModel
{
    /// <summary>A deep copy of the same runtime type, children and value included.</summary>
    public PredicateModel DeepCopy() => TemplateJson.Copy(this);

    /// <summary>
    /// Copies the state of source, a predicate of the same type, into this instance, so references
    /// to this instance held elsewhere stay valid. Later changes to source do not reach it.
    /// </summary>
    public void Apply(PredicateModel source)
    {
        if (source.GetType() != GetType())
        {
            throw new ArgumentException($"A {source.GetType().Name} cannot be applied to a {GetType().Name}.", nameof(source));
        }
        PredicateModel copy = source.DeepCopy();
        foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite))
        {
            property.SetValue(this, property.GetValue(copy));
        }
    }
}

/// <summary>Holds when every one of Predicates holds.</summary>
public class AllModel : PredicateModel
{
    public List<PredicateModel> Predicates { get; set; } = new();
}

/// <summary>Holds when at least one of Predicates holds.</summary>
public class AnyModel : PredicateModel
{
    public List<PredicateModel> Predicates { get; set; } = new();
}

/// <summary>Holds when Predicate does not.</summary>
public class NotModel : PredicateModel
{
    public PredicateModel Predicate { get; set; }
}

/// <summary>A predicate over the answer of one field.</summary>
public abstract class FieldPredicateModel : PredicateModel
{
    public Guid FieldId { get; set; }
}

/// <summary>A comparison of a field's answer with Value (string, int, decimal, DateTime, TimeSpan, bool or a list of them).</summary>
public abstract class ValuePredicateModel : FieldPredicateModel
{
    [JsonConverter(typeof(TypedValueConverter))]
    public object Value { get; set; }
}

public class EqualsValueModel : ValuePredicateModel
{
}

public class GreaterThanValueModel : ValuePredicateModel
{
    public bool Inclusive { get; set; }
}

public class LesserThanValueModel : ValuePredicateModel
{
    public bool Inclusive { get; set; }
}

/// <summary>Holds when the field has an answer.</summary>
public class NonEmptyModel : FieldPredicateModel
{
}

/// <summary>A predicate matching the field's answer against Pattern.</summary>
public abstract class PatternPredicateModel : FieldPredicateModel
{
    public string Pattern { get; set; }
}

public class EmailModel : PatternPredicateModel
{
}

public class PhoneModel : PatternPredicateModel
{
}

public class RegularExpressionModel : PatternPredicateModel
{
}

public class TrueModel : PredicateModel
{
}

public class FalseModel : PredicateModel
{
}
