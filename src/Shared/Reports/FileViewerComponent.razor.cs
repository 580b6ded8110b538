/*
 * Parameters and an injected localizer for a Razor component that shows one file attached to a
 * report, optionally as a thumbnail.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Welvevex.Matchreporting.Application.Features.Reporting.Models.Answers;
using Welvevex.Matchreporting.Client.Infrastructure.Routes;

namespace Welvevex.Matchreporting.Client.Shared.Reports;

public partial class FileViewerComponent
{
    /// <summary>
    /// Filled by dependency injection and gives text localized for this component.
    /// </summary>
    [Inject] private IStringLocalizer<FileViewerComponent> _localizer { get; set; } = default!;

    [Parameter]
    public Guid ReportId { get; set; }

    [Parameter]
    public FileDescriptorModel FileDescriptor { get; set; } = default!;

    [Parameter]
    public bool ShowThumbnail { get; set; } = false;

    /// <summary>
    /// Defaults to an empty string rather than null.
    /// </summary>
    [Parameter]
    public string Style { get; set; } = "";
}
