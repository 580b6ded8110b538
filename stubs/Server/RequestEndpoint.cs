// Stand-in for the backend: the one endpoint every client request reaches.
using System.Text.Json;
using MediatR;
using Welvevex.Matchreporting.Client.Extensions;

namespace Welvevex.Matchreporting.Stubs.Server;

public static class RequestEndpoint
{
    /// <summary>The contract types, compiled into the client, by full name.</summary>
    private static readonly Dictionary<string, Type> RequestTypes = typeof(ClientServiceExtensions).Assembly.GetTypes()
        .Where(type => type.FullName != null && type.GetInterfaces().Any(i => i == typeof(IBaseRequest)))
        .ToDictionary(type => type.FullName!);

    public static readonly JsonSerializerOptions JsonOptions = ClientServiceExtensions.CreateJsonOptions();

    public static void MapRequests(this IEndpointRouteBuilder app)
    {
        app.MapPost("/api/requests/{typeName}", async (string typeName, HttpContext context, IMediator mediator) =>
        {
            if (!RequestTypes.TryGetValue(typeName, out Type? requestType))
            {
                return Results.NotFound();
            }
            object? request = await JsonSerializer.DeserializeAsync(context.Request.Body, requestType, JsonOptions, context.RequestAborted);
            if (request is null)
            {
                return Results.BadRequest();
            }
            object? response = await mediator.Send(request, context.RequestAborted);
            return Results.Json(response, JsonOptions);
        }).RequireAuthorization();
    }
}
