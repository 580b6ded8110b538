using FluentValidation;
using Welvevex.Matchreporting.Application.Features.Reporting.Models;

namespace Welvevex.Matchreporting.Application.Features.Reporting.Validators;

/// <summary>
/// A review rates at least one team or carries a comment. The rating dialog and the review
/// handler run it.
/// </summary>
public class ReviewModelValidator : AbstractValidator<ReviewModel>
{
    public ReviewModelValidator()
    {
        RuleFor(p => p.Rating).NotNull();
        RuleFor(p => p)
            .Must(p => p.Rating?.HomeTeam is not null || p.Rating?.AwayTeam is not null || !string.IsNullOrWhiteSpace(p.Comment))
            .WithMessage("Rate a team or add a comment.");
        RuleFor(p => p.Comment).MaximumLength(1000);
    }
}
