// Stand-in for the backend's file storage: blobs in Azure Storage (Azurite on this machine), by
// container and blob name, through Azure.Storage.Blobs. The connection string is the setting
// Storage:ConnectionString.
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;

namespace Welvevex.Matchreporting.Stubs.Server.Store;

public class FileStorage
{
    public FileStorage(IConfiguration configuration)
    {
        Service = new BlobServiceClient(configuration["Storage:ConnectionString"]);
    }

    public BlobServiceClient Service { get; }

    /// <summary>The container, created if it does not exist yet.</summary>
    public async Task<BlobContainerClient> GetContainerAsync(string container, CancellationToken cancellationToken = default)
    {
        BlobContainerClient client = Service.GetBlobContainerClient(container);
        await client.CreateIfNotExistsAsync(cancellationToken: cancellationToken);
        return client;
    }

    /// <summary>Stores the content as the blob, replacing any blob of that name.</summary>
    public async Task UploadAsync(string container, string blobName, Stream content, string? contentType, CancellationToken cancellationToken = default)
    {
        BlobContainerClient client = await GetContainerAsync(container, cancellationToken);
        BlobUploadOptions options = new() { HttpHeaders = new BlobHttpHeaders { ContentType = contentType } };
        await client.GetBlobClient(blobName).UploadAsync(content, options, cancellationToken);
    }

    public async Task<Stream> OpenReadAsync(string container, string blobName, CancellationToken cancellationToken = default)
    {
        BlobContainerClient client = await GetContainerAsync(container, cancellationToken);
        return await client.GetBlobClient(blobName).OpenReadAsync(cancellationToken: cancellationToken);
    }
}
