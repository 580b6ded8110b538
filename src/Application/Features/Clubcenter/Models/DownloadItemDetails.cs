using Welvevex.Matchreporting.Core.Enums;

namespace Welvevex.Matchreporting.Application.Features.Clubcenter.Models;

/// <summary>The details of a download item that both dialogs edit; the item and both commands carry them.</summary>
public abstract class DownloadItemDetails
{
    public string Title { get; set; }

    public string Description { get; set; }

    public string Category { get; set; }

    public IEnumerable<DownloadItemAccessRole> AccessRoles { get; set; } = Array.Empty<DownloadItemAccessRole>();
}
