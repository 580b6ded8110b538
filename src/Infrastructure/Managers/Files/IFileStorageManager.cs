using Microsoft.AspNetCore.Components.Forms;

namespace Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;

public interface IFileStorageManager
{
    /// <summary>
    /// Uploads the file to the blob the SAS URI names, with the given metadata, reporting the
    /// share of bytes sent (0 to 1) to progress.
    /// </summary>
    Task UploadAsync(Uri sasUri, IBrowserFile file, long maxAllowedSize, IDictionary<string, string> metadata,
        Action<double> progress, CancellationToken cancellationToken = default);
}
