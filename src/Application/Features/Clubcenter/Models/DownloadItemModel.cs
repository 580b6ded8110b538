using Welvevex.Matchreporting.Core.Enums;

namespace Welvevex.Matchreporting.Application.Features.Clubcenter.Models;

/// <summary>A club-center download item: its details and the stored file's name, type and size.</summary>
public class DownloadItemModel : IDownloadItemDetails
{
    public Guid DownloadItemId { get; set; }

    public string Title { get; set; }

    public string Description { get; set; }

    public string Category { get; set; }

    public IEnumerable<DownloadItemAccessRole> AccessRoles { get; set; } = Array.Empty<DownloadItemAccessRole>();

    public string Filename { get; set; }

    public string ContentType { get; set; }

    public long ContentLength { get; set; }
}
