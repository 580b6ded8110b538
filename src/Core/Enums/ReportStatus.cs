namespace Welvevex.Matchreporting.Core.Enums;

/// <summary>
/// Where a report stands: filled in (InProgress), handed in (Submitted), being reviewed (InReview),
/// ended (Closed).
/// </summary>
public enum ReportStatus
{
    InProgress,
    Submitted,
    InReview,
    Closed
}
