using Welvevex.Matchreporting.Core.Enums;

namespace Welvevex.Matchreporting.Application.Features.Clubcenter.Models;

/// <summary>The details of a download item that both dialogs edit.</summary>
public interface IDownloadItemDetails
{
    string Title { get; set; }

    string Description { get; set; }

    string Category { get; set; }

    IEnumerable<DownloadItemAccessRole> AccessRoles { get; set; }
}
