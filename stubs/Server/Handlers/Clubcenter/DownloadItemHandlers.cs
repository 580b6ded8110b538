// Stand-in for the backend: creates download items (the file goes into FileStorage), changes
// their details and lists them.
using FluentValidation;
using MediatR;
using Welvevex.Matchreporting.Application.Features.Clubcenter.Commands;
using Welvevex.Matchreporting.Application.Features.Clubcenter.Models;
using Welvevex.Matchreporting.Application.Features.Clubcenter.Queries;
using Welvevex.Matchreporting.Application.Features.Clubcenter.Validators;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Stubs.Server.Store;

namespace Welvevex.Matchreporting.Stubs.Server.Handlers.Clubcenter;

public class CreateDownloadItemCommandHandler(StubStore store, FileStorage storage)
    : IRequestHandler<CreateDownloadItemCommand, IResult<DownloadItemModel>>
{
    public async Task<IResult<DownloadItemModel>> Handle(CreateDownloadItemCommand request, CancellationToken cancellationToken)
    {
        string[] errors = DownloadItemRules.Check(new CreateDownloadItemCommandValidator(), request);
        if (errors.Length > 0)
        {
            return Result<DownloadItemModel>.Fail(errors);
        }
        DownloadItemModel item = new()
        {
            DownloadItemId = Guid.NewGuid(),
            Filename = request.Filename,
            ContentType = request.ContentType,
            ContentLength = request.ContentLength
        };
        DownloadItemRules.CopyDetails(request, item);
        await using (Stream content = request.OpenContentStream())
        {
            await storage.UploadAsync(StubStore.DownloadItemContainer, StubStore.BlobName(item), content, item.ContentType, cancellationToken);
        }
        lock (store.Sync)
        {
            store.DownloadItems.Add(item);
        }
        return Result<DownloadItemModel>.Success(item, $"Download item '{item.Title}' created.");
    }
}

public class ChangeDownloadItemDetailsCommandHandler(StubStore store)
    : IRequestHandler<ChangeDownloadItemDetailsCommand, IResult<DownloadItemModel>>
{
    public Task<IResult<DownloadItemModel>> Handle(ChangeDownloadItemDetailsCommand request, CancellationToken cancellationToken)
    {
        string[] errors = DownloadItemRules.Check(new ChangeDownloadItemDetailsCommandValidator(), request);
        if (errors.Length > 0)
        {
            return Task.FromResult<IResult<DownloadItemModel>>(Result<DownloadItemModel>.Fail(errors));
        }
        lock (store.Sync)
        {
            DownloadItemModel? item = store.DownloadItems.FirstOrDefault(candidate => candidate.DownloadItemId == request.DownloadItemId);
            if (item is null)
            {
                return Task.FromResult<IResult<DownloadItemModel>>(Result<DownloadItemModel>.Fail("The download item does not exist."));
            }
            DownloadItemRules.CopyDetails(request, item);
            return Task.FromResult<IResult<DownloadItemModel>>(Result<DownloadItemModel>.Success(item, $"Details of '{item.Title}' changed."));
        }
    }
}

public class GetDownloadItemsQueryHandler(StubStore store) : IRequestHandler<GetDownloadItemsQuery, IResult<List<DownloadItemModel>>>
{
    public Task<IResult<List<DownloadItemModel>>> Handle(GetDownloadItemsQuery request, CancellationToken cancellationToken)
    {
        lock (store.Sync)
        {
            List<DownloadItemModel> items = store.DownloadItems.OrderBy(item => item.Category).ThenBy(item => item.Title).ToList();
            return Task.FromResult<IResult<List<DownloadItemModel>>>(Result<List<DownloadItemModel>>.Success(items));
        }
    }
}

internal static class DownloadItemRules
{
    /// <summary>The same rules the dialogs show; their messages when broken.</summary>
    public static string[] Check<T>(IValidator<T> validator, T request)
        => validator.Validate(request).Errors.Select(failure => failure.ErrorMessage).ToArray();

    public static void CopyDetails(DownloadItemDetails source, DownloadItemDetails target)
    {
        target.Title = source.Title;
        target.Description = source.Description;
        target.Category = source.Category;
        target.AccessRoles = source.AccessRoles.ToArray();
    }
}
