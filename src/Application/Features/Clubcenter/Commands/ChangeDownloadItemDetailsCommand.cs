using MediatR;
using Welvevex.Matchreporting.Application.Features.Clubcenter.Models;
using Welvevex.Matchreporting.Application.Wrapper;

namespace Welvevex.Matchreporting.Application.Features.Clubcenter.Commands;

/// <summary>Changes the details of the download item <see cref="DownloadItemId"/>; its file stays.</summary>
public class ChangeDownloadItemDetailsCommand : DownloadItemDetails, IRequest<IResult<DownloadItemModel>>
{
    public Guid DownloadItemId { get; set; }
}
