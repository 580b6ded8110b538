using System.Collections;
using System.Text.RegularExpressions;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Predicates;
using Welvevex.Matchreporting.Application.Features.Reporting.Models;

namespace Welvevex.Matchreporting.Forms.Extensions;

/// <summary>
/// Evaluates a template predicate on an answer row. Empty answers (null, blank text, no chosen
/// option or file) hold only for a negated NonEmpty; comparisons of a list answer (select, file)
/// use its items for Equals and its count for GreaterThan and LesserThan.
/// </summary>
public static class PredicateExtensions
{
    public const string DefaultEmailPattern = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";
    public const string DefaultPhonePattern = @"^\+?[0-9 ()/-]{6,}$";

    public static bool Evaluate(this PredicateModel predicate, AnswerRowModel row) => predicate switch
    {
        AllModel all => all.Predicates.All(p => p.Evaluate(row)),
        AnyModel any => any.Predicates.Any(p => p.Evaluate(row)),
        NotModel not => !not.Predicate.Evaluate(row),
        TrueModel => true,
        FalseModel => false,
        NonEmptyModel nonEmpty => !IsEmpty(row.Retrieve(nonEmpty.FieldId)),
        EqualsValueModel equals => AreEqual(row.Retrieve(equals.FieldId), equals.Value),
        GreaterThanValueModel greater => Compare(row.Retrieve(greater.FieldId), greater.Value) is int order && (order > 0 || (greater.Inclusive && order == 0)),
        LesserThanValueModel lesser => Compare(row.Retrieve(lesser.FieldId), lesser.Value) is int order && (order < 0 || (lesser.Inclusive && order == 0)),
        EmailModel email => Matches(row.Retrieve(email.FieldId), string.IsNullOrEmpty(email.Pattern) ? DefaultEmailPattern : email.Pattern),
        PhoneModel phone => Matches(row.Retrieve(phone.FieldId), string.IsNullOrEmpty(phone.Pattern) ? DefaultPhonePattern : phone.Pattern),
        RegularExpressionModel regex => Matches(row.Retrieve(regex.FieldId), regex.Pattern ?? string.Empty),
        _ => throw new NotSupportedException($"No evaluation for the predicate {predicate.GetType().Name}.")
    };

    private static bool IsEmpty(object? value) => value switch
    {
        null => true,
        string text => string.IsNullOrWhiteSpace(text),
        IEnumerable items => !items.Cast<object>().Any(),
        _ => false
    };

    private static List<object> Items(object value) => value is IEnumerable items and not string ? items.Cast<object>().ToList() : new List<object> { value };

    /// <summary>
    /// A list answer equals a list value with the same items in any order and contains a single
    /// value; a single answer equals a single value or is one of a list value.
    /// </summary>
    private static bool AreEqual(object? answer, object? value)
    {
        if (IsEmpty(answer) || value is null)
        {
            return false;
        }
        bool answerIsList = answer is IEnumerable and not string;
        bool valueIsList = value is IEnumerable and not string;
        List<object> answers = Items(answer!);
        List<object> values = Items(value);
        if (answerIsList && valueIsList)
        {
            return answers.Count == values.Count && answers.All(a => values.Any(v => Same(a, v)));
        }
        return answerIsList ? answers.Any(a => Same(a, value)) : values.Any(v => Same(answer!, v));
    }

    private static bool Same(object answer, object value) => Compare(answer, value) == 0;

    /// <summary>The order of answer against value, or null when either is empty or they do not compare.</summary>
    private static int? Compare(object? answer, object? value)
    {
        if (IsEmpty(answer) || value is null || value is IEnumerable and not string)
        {
            return null;
        }
        if (answer is IEnumerable items and not string)
        {
            answer = items.Cast<object>().Count();
        }
        return (answer, value) switch
        {
            (string a, string v) => string.Compare(a, v, StringComparison.Ordinal),
            (int or decimal, int or decimal) => Convert.ToDecimal(answer).CompareTo(Convert.ToDecimal(value)),
            (DateTime a, DateTime v) => a.CompareTo(v),
            (TimeSpan a, TimeSpan v) => a.CompareTo(v),
            (bool a, bool v) => a.CompareTo(v),
            _ => null
        };
    }

    private static bool Matches(object? answer, string pattern)
        => !IsEmpty(answer) && Items(answer!).All(item => Regex.IsMatch(Convert.ToString(item, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty, pattern));
}
