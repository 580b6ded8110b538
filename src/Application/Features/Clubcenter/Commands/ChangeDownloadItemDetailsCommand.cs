using MediatR;
using Welvevex.Matchreporting.Application.Features.Clubcenter.Models;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Core.Enums;

namespace Welvevex.Matchreporting.Application.Features.Clubcenter.Commands;

/// <summary>Changes the details of the download item <see cref="DownloadItemId"/>; its file stays.</summary>
public class ChangeDownloadItemDetailsCommand : IRequest<IResult<DownloadItemModel>>, IDownloadItemDetails
{
    public Guid DownloadItemId { get; set; }

    public string Title { get; set; }

    public string Description { get; set; }

    public string Category { get; set; }

    public IEnumerable<DownloadItemAccessRole> AccessRoles { get; set; } = Array.Empty<DownloadItemAccessRole>();
}
