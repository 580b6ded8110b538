using MediatR;
using Welvevex.Matchreporting.Application.Features.Reporting.Models;
using Welvevex.Matchreporting.Application.Wrapper;

namespace Welvevex.Matchreporting.Application.Features.Reporting.Commands;

/// <summary>Submits, withdraws or closes a report; returns its new state.</summary>
public class ChangeReportStatusCommand : IRequest<IResult<ReportStateModel>>
{
    public Guid ReportId { get; set; }

    public ReportStatusChange Change { get; set; }
}

public enum ReportStatusChange
{
    /// <summary>InProgress to Submitted, when every answer is valid.</summary>
    Submit,

    /// <summary>Submitted back to InProgress.</summary>
    Withdraw,

    /// <summary>Submitted or InReview to Closed.</summary>
    Close
}
