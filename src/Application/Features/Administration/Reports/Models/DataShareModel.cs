namespace Welvevex.Matchreporting.Application.Features.Administration.Reports.Models;

/// <summary>
/// Shows, read-only, the answers of a source question (in the report of the same match made from
/// the source template and version) at one question of this report, or at none when QuestionId is
/// null. Identified by QuestionId, SourceTemplateId, SourceVersion and SourceQuestionId together;
/// the texts are for display.
/// </summary>
public class DataShareModel
{
    public Guid? QuestionId { get; set; }

    public Guid SourceTemplateId { get; set; }

    public int SourceVersion { get; set; }

    public Guid SourceQuestionId { get; set; }

    public string? SourceSnapshotTitle { get; set; }

    public string? SourceQuestionText { get; set; }

    public string? QuestionText { get; set; }
}
