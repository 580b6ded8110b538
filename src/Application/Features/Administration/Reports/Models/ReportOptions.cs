namespace Welvevex.Matchreporting.Application.Features.Administration.Reports.Models;

/// <summary>
/// How a report's due date is set and what happens at it. Exactly one due-date source is set: an
/// offset from the match's date, or a fixed date.
/// </summary>
public class ReportOptions
{
    /// <summary>The report is listed for its users from this many days before the due date.</summary>
    public int PublishDaysBeforeDueDate { get; set; }

    /// <summary>Due date = the match's date plus this offset.</summary>
    public TimeSpan? SyncDueDateFromMatchWithOffset { get; set; }

    public DateTime? FixedDueDateUTC { get; set; }

    /// <summary>A report still in progress is submitted once its due date has passed.</summary>
    public bool AutoSubmit { get; set; }

    public ReportOptions Copy() => (ReportOptions)MemberwiseClone();
}
