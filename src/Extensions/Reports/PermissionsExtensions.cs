using Welvevex.Matchreporting.Shared.Requests.Identity;

namespace Welvevex.Matchreporting.Client.Extensions.Reports;

public static class PermissionsExtensions
{
    /// <summary>True when the list holds an entry for the report that allows editing; false for a null list.</summary>
    public static bool CanEdit(this IEnumerable<ReportAccessPermissions>? permissions, Guid reportId)
        => permissions?.Any(p => p.ReportId == reportId && p.CanEdit) ?? false;
}
