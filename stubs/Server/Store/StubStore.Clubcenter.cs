// Stand-in for the backend: the club center's download items. Their files are blobs in
// FileStorage, in DownloadItemContainer under BlobName(item).
using Welvevex.Matchreporting.Application.Features.Clubcenter.Models;

namespace Welvevex.Matchreporting.Stubs.Server.Store;

public partial class StubStore
{
    public const string DownloadItemContainer = "clubcenter";

    public List<DownloadItemModel> DownloadItems { get; } = new();

    public static string BlobName(DownloadItemModel item) => $"{item.DownloadItemId}/{item.Filename}";
}
