// Stand-in for the backend: the file route that streams a report's file back (no token: <img>
// and <a> send none, and the ids are unguessable), and the storage CORS rule that lets the
// app's pages upload straight to Azurite.
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Welvevex.Matchreporting.Stubs.Server.Store;

namespace Welvevex.Matchreporting.Stubs.Server.Handlers.Reporting;

public static class FileEndpoints
{
    public const string CorsMethods = "GET,PUT,OPTIONS,HEAD";

    public static void MapReportFiles(this IEndpointRouteBuilder app)
    {
        app.MapGet("/api/files/{reportId:guid}/{fileId:guid}/{filename}", async (Guid reportId, Guid fileId, FileStorage storage, CancellationToken cancellationToken) =>
        {
            BlobClient blob = storage.Service.GetBlobContainerClient(ReportFiles.Container).GetBlobClient(ReportFiles.BlobName(reportId, fileId));
            try
            {
                BlobProperties properties = await blob.GetPropertiesAsync(cancellationToken: cancellationToken);
                Stream content = await blob.OpenReadAsync(cancellationToken: cancellationToken);
                return Results.Stream(content, properties.ContentType ?? "application/octet-stream", enableRangeProcessing: true);
            }
            catch (RequestFailedException exception) when (exception.Status == 404)
            {
                return Results.NotFound();
            }
        });
    }

    /// <summary>
    /// Once the server listens, adds its origins (for a loopback address under both 127.0.0.1 and
    /// localhost) to the storage's CORS rule for GET, PUT, OPTIONS and HEAD with all headers,
    /// keeping the rules other apps set.
    /// </summary>
    public static void AllowStorageUploadsFromApp(this WebApplication app)
    {
        app.Lifetime.ApplicationStarted.Register(() =>
        {
            ICollection<string> addresses = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()?.Addresses ?? Array.Empty<string>();
            List<string> origins = addresses.Select(a => new Uri(a.Replace("://+", "://localhost").Replace("://*", "://localhost")))
                .SelectMany(uri => uri.IsLoopback ? new[] { "127.0.0.1", "localhost" }.Select(host => $"{uri.Scheme}://{host}:{uri.Port}") : new[] { $"{uri.Scheme}://{uri.Authority}" })
                .Distinct().ToList();
            if (origins.Count == 0)
            {
                return;
            }
            try
            {
                SetCorsAsync(app.Services.GetRequiredService<FileStorage>().Service, origins).GetAwaiter().GetResult();
            }
            catch (Exception exception)
            {
                app.Logger.LogWarning(exception, "The storage CORS rule for {Origins} was not set; uploads from the browser will fail.", string.Join(", ", origins));
            }
        });
    }

    public static async Task SetCorsAsync(BlobServiceClient service, IEnumerable<string> origins)
    {
        BlobServiceProperties properties = await service.GetPropertiesAsync();
        BlobCorsRule? rule = properties.Cors.FirstOrDefault(r => r.AllowedMethods == CorsMethods && r.AllowedHeaders == "*");
        if (rule is null)
        {
            rule = new BlobCorsRule { AllowedMethods = CorsMethods, AllowedHeaders = "*", ExposedHeaders = "*", MaxAgeInSeconds = 3600, AllowedOrigins = "" };
            properties.Cors.Add(rule);
        }
        rule.AllowedOrigins = string.Join(",", rule.AllowedOrigins.Split(',', StringSplitOptions.RemoveEmptyEntries).Union(origins));
        await service.SetPropertiesAsync(properties);
    }
}
