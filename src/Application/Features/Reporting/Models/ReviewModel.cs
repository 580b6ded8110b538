using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Core.Enums;

namespace Welvevex.Matchreporting.Application.Features.Reporting.Models;

/// <summary>A reviewer's rating of both teams for an answer, with a comment.</summary>
public class ReviewModel
{
    public RatingModel Rating { get; set; } = new();

    public string Comment { get; set; }

    public ReviewModel DeepCopy() => TemplateJson.Copy(this);
}

public class RatingModel
{
    public RatingScore? HomeTeam { get; set; }

    public RatingScore? AwayTeam { get; set; }
}
