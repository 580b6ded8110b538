using System.Text.Json.Serialization;
using MediatR;
using Welvevex.Matchreporting.Application.Features.Clubcenter.Models;
using Welvevex.Matchreporting.Application.Wrapper;

namespace Welvevex.Matchreporting.Application.Features.Clubcenter.Commands;

/// <summary>
/// Creates a download item with its file. The file cannot go as JSON: the client's own handler
/// opens <see cref="OpenContentStream"/> and posts the fields and the file as multipart.
/// </summary>
public class CreateDownloadItemCommand : DownloadItemDetails, IRequest<IResult<DownloadItemModel>>
{
    public string Filename { get; set; }

    [JsonIgnore]
    public Func<Stream> OpenContentStream { get; set; }

    public string ContentType { get; set; }

    public long ContentLength { get; set; }
}
