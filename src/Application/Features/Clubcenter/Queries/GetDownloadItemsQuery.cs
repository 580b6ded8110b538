using MediatR;
using Welvevex.Matchreporting.Application.Features.Clubcenter.Models;
using Welvevex.Matchreporting.Application.Wrapper;

namespace Welvevex.Matchreporting.Application.Features.Clubcenter.Queries;

/// <summary>Lists every download item, by category and title.</summary>
public class GetDownloadItemsQuery : IRequest<IResult<List<DownloadItemModel>>>
{
}
