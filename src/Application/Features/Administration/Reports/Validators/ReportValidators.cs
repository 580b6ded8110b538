/*
 * Validates the report commands with FluentValidation and holds DueDateRules, the two fixed-date
 * rules shared by report options, report creation and automation options. Report creation keeps
 * its cross-field checks in named rule sets, so running only the default rules skips the match and
 * due-date checks. Setting options nests ReportOptionsValidator under the Options property.
 */
using System.Linq.Expressions;
using FluentValidation;
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Commands;
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Models;

namespace Welvevex.Matchreporting.Application.Features.Administration.Reports.Validators;

/// <summary>
/// The default rules check each field; the rule sets "Match" and "DueDate" check the rules that
/// span fields. The create page and the handler run all rule sets.
/// </summary>
public class CreateReportFromSnapshotCommandValidator : AbstractValidator<CreateReportFromSnapshotCommand>
{
    /// <summary>
    /// Callers pass these rule set names to include these checks; the default rules alone leave
    /// them out.
    /// </summary>
    public const string MatchRuleSet = "Match";
    public const string DueDateRuleSet = "DueDate";

    public CreateReportFromSnapshotCommandValidator()
    {
        RuleFor(p => p.Title).NotEmpty().WithMessage("Title is required.");
        RuleFor(p => p.TemplateId).NotEmpty().WithMessage("Pick a snapshot.");
        // There is no When guard here, so an unset Version of 0 fails with the same message as an
        // empty TemplateId, even when the snapshot is blank too.
        RuleFor(p => p.Version).GreaterThan(0).WithMessage("Pick a snapshot.");
        RuleSet(MatchRuleSet, () =>
        {
            RuleFor(p => p.MatchId).NotNull().WithMessage("Pick a match.");
        });
        RuleSet(DueDateRuleSet, () =>
        {
            // The offset is added to the match's date, so with no MatchId it must be null. A fixed
            // date needs no match.
            RuleFor(p => p.SyncDueDateFromMatchWithOffset)
                .Null().When(p => p.MatchId is null).WithMessage("An offset needs a match.");
            DueDateRules.Add(this, p => p.SyncDueDateFromMatchWithOffset, p => p.FixedDueDateUTC);
        });
    }
}

public class SetOptionsCommandValidator : AbstractValidator<SetOptionsCommand>
{
    public SetOptionsCommandValidator()
    {
        // NotNull reports a null Options. FluentValidation skips a child validator for a null
        // value, so ReportOptionsValidator runs only on a set object.
        RuleFor(p => p.Options).NotNull().SetValidator(new ReportOptionsValidator());
    }
}

/// <summary>Exactly one due-date source, and publishing from 0 or more days before it.</summary>
public class ReportOptionsValidator : AbstractValidator<ReportOptions>
{
    public ReportOptionsValidator()
    {
        RuleFor(p => p.PublishDaysBeforeDueDate).GreaterThanOrEqualTo(0).WithMessage("Publish days must be 0 or more.");
        DueDateRules.Add(this, p => p.SyncDueDateFromMatchWithOffset, p => p.FixedDueDateUTC);
    }
}

/// <summary>Exactly one due-date source: an offset from the match or a fixed date; messages on the fixed date.</summary>
internal static class DueDateRules
{
    public static void Add<T>(AbstractValidator<T> validator, Expression<Func<T, TimeSpan?>> offset, Expression<Func<T, DateTime?>> fixedDate)
    {
        // The offset expression is compiled once so the When conditions can read the offset.
        // fixedDate stays an expression because RuleFor takes the property name from it.
        Func<T, TimeSpan?> readOffset = offset.Compile();
        validator.RuleFor(fixedDate)
            .NotNull().When(p => readOffset(p) is null)
            .WithMessage("Set an offset from the match or a fixed due date.");
        // The two conditions are opposites, so exactly one of these rules applies. With the offset
        // null and the fixed date null, the first rule fails; with a two-day offset plus a fixed
        // date, this rule fails.
        validator.RuleFor(fixedDate)
            .Null().When(p => readOffset(p) is not null)
            .WithMessage("Set either an offset or a fixed due date, not both.");
    }
}

public class AddDataShareCommandValidator : AbstractValidator<AddDataShareCommand>
{
    public AddDataShareCommandValidator()
    {
        RuleFor(p => p.SourceTemplateId).NotEmpty().WithMessage("Pick a snapshot.");
        RuleFor(p => p.SourceVersion).GreaterThan(0).WithMessage("Pick a snapshot.");
        RuleFor(p => p.SourceQuestionId).NotEmpty().WithMessage("Pick a source question.");
    }
}

public class GiveAccessToPersonCommandValidator : AbstractValidator<GiveAccessToPersonCommand>
{
    public GiveAccessToPersonCommandValidator()
    {
        RuleFor(p => p.PersonId).GreaterThan(0).WithMessage("Enter the person's number.");
        RuleFor(p => p.Access).IsInEnum();
    }
}

public class GiveAccessToRoleCommandValidator : AbstractValidator<GiveAccessToRoleCommand>
{
    public GiveAccessToRoleCommandValidator()
    {
        RuleFor(p => p.Role).IsInEnum();
        RuleFor(p => p.Access).IsInEnum();
    }
}
