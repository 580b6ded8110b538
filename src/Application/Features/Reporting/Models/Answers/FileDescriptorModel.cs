namespace Welvevex.Matchreporting.Application.Features.Reporting.Models.Answers;

/// <summary>A file stored for a file field; equal when all its members are.</summary>
public record FileDescriptorModel
{
    public Guid FileId { get; set; }

    public string Filename { get; set; } = string.Empty;

    public string ContentType { get; set; } = string.Empty;

    public long Size { get; set; }
}
