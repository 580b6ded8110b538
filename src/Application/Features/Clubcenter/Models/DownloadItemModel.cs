namespace Welvevex.Matchreporting.Application.Features.Clubcenter.Models;

/// <summary>A club-center download item: its details and the stored file's name, type and size.</summary>
public class DownloadItemModel : DownloadItemDetails
{
    public Guid DownloadItemId { get; set; }

    public string Filename { get; set; }

    public string ContentType { get; set; }

    public long ContentLength { get; set; }
}
