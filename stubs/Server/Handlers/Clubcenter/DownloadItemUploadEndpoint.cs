// Stand-in for the backend: the multipart route CreateDownloadItemCommand arrives on, since its
// file cannot go as JSON. It rebuilds the command from the form and sends it to the same handler.
using MediatR;
using Welvevex.Matchreporting.Application.Features.Clubcenter.Commands;
using Welvevex.Matchreporting.Client.Infrastructure.Clubcenter;
using Welvevex.Matchreporting.Core.Enums;

namespace Welvevex.Matchreporting.Stubs.Server.Handlers.Clubcenter;

public static class DownloadItemUploadEndpoint
{
    public static void MapDownloadItemUpload(this IEndpointRouteBuilder app)
    {
        app.MapPost("/" + CreateDownloadItemHandler.Route, async (HttpContext context, IMediator mediator) =>
        {
            if (!context.Request.HasFormContentType)
            {
                return Results.BadRequest();
            }
            IFormCollection form = await context.Request.ReadFormAsync(context.RequestAborted);
            IFormFile? file = form.Files.GetFile(CreateDownloadItemHandler.FilePart);
            CreateDownloadItemCommand command = new()
            {
                Title = form[nameof(CreateDownloadItemCommand.Title)],
                Description = form[nameof(CreateDownloadItemCommand.Description)],
                Category = form[nameof(CreateDownloadItemCommand.Category)],
                AccessRoles = form[nameof(CreateDownloadItemCommand.AccessRoles)]
                    .Select(role => Enum.TryParse(role, out DownloadItemAccessRole parsed) ? parsed : (DownloadItemAccessRole?)null)
                    .OfType<DownloadItemAccessRole>().ToArray(),
                Filename = form[nameof(CreateDownloadItemCommand.Filename)],
                ContentType = file?.ContentType,
                ContentLength = file?.Length ?? 0,
                OpenContentStream = file is null ? null : file.OpenReadStream
            };
            object? result = await mediator.Send(command, context.RequestAborted);
            return Results.Json(result, RequestEndpoint.JsonOptions);
        }).RequireAuthorization();
    }
}
