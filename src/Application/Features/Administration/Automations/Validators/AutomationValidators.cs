/*
 * Validates the automation commands with FluentValidation. Create and update share a generic base
 * over IAutomationOptions, so both check the snapshot, the publish days and the due-date source
 * the same way. The fixed-date rules come from DueDateRules in the report validators, and the base
 * adds the matching rule on the offset field. The name, data-share and access commands have their
 * own small validators.
 */
using FluentValidation;
using Welvevex.Matchreporting.Application.Features.Administration.Automations.Commands;
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Validators;

namespace Welvevex.Matchreporting.Application.Features.Administration.Automations.Validators;

/// <summary>
/// A snapshot, publishing from 0 or more days before the due date, and exactly one due-date
/// source: an offset from the match or a fixed date.
/// </summary>
public abstract class AutomationOptionsValidator<T> : AbstractValidator<T> where T : IAutomationOptions
{
    protected AutomationOptionsValidator()
    {
        RuleFor(p => p.TemplateId).NotEmpty().WithMessage("Pick a snapshot.");
        // With no snapshot picked, Version is not checked, so only "Pick a snapshot." shows.
        RuleFor(p => p.Version).GreaterThan(0).When(p => p.TemplateId != Guid.Empty).WithMessage("Pick a version of the snapshot.");
        RuleFor(p => p.PublishDaysBeforeDueDate).GreaterThanOrEqualTo(0).WithMessage("Publish days must be 0 or more.");
        // The offset field shows the message too, since only one of the two fields is on screen.
        RuleFor(p => p.SyncDueDateFromMatchWithOffset)
            .NotNull().When(p => p.FixedDueDateUTC is null)
            .WithMessage("Set an offset from the match or a fixed due date.");
        // Adds both FixedDueDateUTC rules. With both sources null, each of the two fields shows
        // the message; with both set, only the fixed date shows "not both".
        DueDateRules.Add(this, p => p.SyncDueDateFromMatchWithOffset, p => p.FixedDueDateUTC);
    }
}

public class CreateAutomationCommandValidator : AutomationOptionsValidator<CreateAutomationCommand>
{
    public CreateAutomationCommandValidator()
    {
        RuleFor(p => p.Name).NotEmpty().WithMessage("Name is required.");
    }
}

/// <summary>
/// Has only the base rules, because this command carries no name.
/// </summary>
public class UpdateAutomationOptionsCommandValidator : AutomationOptionsValidator<UpdateAutomationOptionsCommand>
{
}

public class ChangeDescriptionCommandValidator : AbstractValidator<ChangeDescriptionCommand>
{
    public ChangeDescriptionCommandValidator()
    {
        RuleFor(p => p.Name).NotEmpty().WithMessage("Name is required.");
    }
}

public class AddDataShareCommandValidator : AbstractValidator<AddDataShareCommand>
{
    public AddDataShareCommandValidator()
    {
        RuleFor(p => p.SourceTemplateId).NotEmpty().WithMessage("Pick a snapshot.");
        RuleFor(p => p.SourceVersion).GreaterThan(0).When(p => p.SourceTemplateId != Guid.Empty).WithMessage("Pick a version of the snapshot.");
        RuleFor(p => p.SourceQuestionId).NotEmpty().WithMessage("Pick a source question.");
    }
}

public class GiveAccessToPersonCommandValidator : AbstractValidator<GiveAccessToPersonCommand>
{
    public GiveAccessToPersonCommandValidator()
    {
        // Zero and negative numbers fail.
        RuleFor(p => p.PersonId).GreaterThan(0).WithMessage("Enter the person's number.");
        // IsInEnum fails an integer cast to AccessPolicy that names no declared member.
        RuleFor(p => p.Access).IsInEnum();
    }
}

public class GiveAccessToRoleCommandValidator : AbstractValidator<GiveAccessToRoleCommand>
{
    public GiveAccessToRoleCommandValidator()
    {
        // Both enum properties must hold declared members.
        RuleFor(p => p.Role).IsInEnum();
        RuleFor(p => p.Access).IsInEnum();
    }
}
