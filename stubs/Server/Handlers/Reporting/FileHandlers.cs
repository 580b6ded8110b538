// Stand-in for the backend: the files of a report's file fields. A new file is a blob named
// "{reportId}/{fileId}" in the container "reports"; the caller gets a SAS URI that may only create
// and write that one blob, for a short time, and the browser uploads to it directly.
using Azure.Storage.Blobs;
using Azure.Storage.Sas;
using MediatR;
using Welvevex.Matchreporting.Application.Features.Reporting.Commands;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Core.Enums;
using Welvevex.Matchreporting.Forms;
using Welvevex.Matchreporting.Forms.Fields;
using Welvevex.Matchreporting.Stubs.Server.Identity;
using Welvevex.Matchreporting.Stubs.Server.Store;

namespace Welvevex.Matchreporting.Stubs.Server.Handlers.Reporting;

public static class ReportFiles
{
    public const string Container = "reports";

    public static readonly TimeSpan SasLifetime = TimeSpan.FromMinutes(15);

    public static string BlobName(Guid reportId, Guid fileId) => $"{reportId}/{fileId}";

    /// <summary>The field's limit for the content type: videos have their own.</summary>
    public static long MaxSize(FileField field, string contentType)
        => contentType.Contains("video") ? field.MaxAllowedFileSizeVideos : field.MaxAllowedFileSize;

    /// <summary>No allowed types means any; otherwise an exact type or a "type/*" pattern.</summary>
    public static bool IsAllowed(FileField field, string contentType)
        => !field.AllowedMimeTypes.Any() || field.AllowedMimeTypes.Any(allowed =>
            allowed.EndsWith("/*")
                ? contentType.StartsWith(allowed[..^1], StringComparison.OrdinalIgnoreCase)
                : string.Equals(allowed.Trim(), contentType, StringComparison.OrdinalIgnoreCase));

    /// <summary>The name without any path, and without characters a file name cannot hold.</summary>
    public static string SafeFilename(string? untrusted)
    {
        string name = Path.GetFileName((untrusted ?? string.Empty).Replace('\\', '/')).Trim();
        name = new string(name.Where(c => !char.IsControl(c) && !Path.GetInvalidFileNameChars().Contains(c)).ToArray());
        return name.Length == 0 ? "file" : name;
    }
}

/// <summary>
/// A file for a file field of a report in progress the user may edit: type and size within the
/// field's limits. Returns the new file's id, its safe name and a write-only SAS on its blob.
/// </summary>
public class CreateNewFileSASHandler : ReportHandlerBase, IRequestHandler<CreateNewFileSASCommand, IResult<CreateNewFileSASResponse>>
{
    private readonly FileStorage _storage;

    public CreateNewFileSASHandler(StubStore store, StandInUser user, FileStorage storage) : base(store, user) => _storage = storage;

    public async Task<IResult<CreateNewFileSASResponse>> Handle(CreateNewFileSASCommand request, CancellationToken cancellationToken)
    {
        string contentType = request.ContentType ?? string.Empty;
        string? refusal = Check(request, contentType);
        if (refusal is not null)
        {
            return Result<CreateNewFileSASResponse>.Fail(refusal);
        }
        Guid fileId = Guid.NewGuid();
        BlobContainerClient container = await _storage.GetContainerAsync(ReportFiles.Container, cancellationToken);
        Uri sas = container.GetBlobClient(ReportFiles.BlobName(request.ReportId, fileId))
            .GenerateSasUri(BlobSasPermissions.Create | BlobSasPermissions.Write, DateTimeOffset.UtcNow.Add(ReportFiles.SasLifetime));
        return Result<CreateNewFileSASResponse>.Success(new CreateNewFileSASResponse
        {
            UriWithSAS = sas.ToString(),
            FileId = fileId,
            Filename = ReportFiles.SafeFilename(request.UntrustedFilename),
            ContentType = contentType,
            Size = request.Size
        });
    }

    private string? Check(CreateNewFileSASCommand request, string contentType)
    {
        lock (Store.Sync)
        {
            ReportEntity? report = Find(request.ReportId, AccessPolicy.Write, out string message);
            if (report is null)
            {
                return message;
            }
            if (report.Status != ReportStatus.InProgress)
            {
                return "Only a report in progress can be answered.";
            }
            Question? question = report.FindQuestion(request.QuestionId);
            if (question?.Fields.FirstOrDefault(f => f.FieldId == request.FieldId) is not FileField field)
            {
                return $"File field {request.FieldId} was not found.";
            }
            if (!ReportFiles.IsAllowed(field, contentType))
            {
                return $"Files of type {contentType} are not allowed here.";
            }
            long maxSize = ReportFiles.MaxSize(field, contentType);
            return request.Size > maxSize ? $"The file is larger than the allowed {maxSize} bytes." : null;
        }
    }
}
