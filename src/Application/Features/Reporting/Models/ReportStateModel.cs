using Welvevex.Matchreporting.Core.Enums;

namespace Welvevex.Matchreporting.Application.Features.Reporting.Models;

/// <summary>A report's status, and whether every answer passes its question's validation rules.</summary>
public class ReportStateModel
{
    public ReportStatus Status { get; set; }

    public bool IsValid { get; set; }
}
