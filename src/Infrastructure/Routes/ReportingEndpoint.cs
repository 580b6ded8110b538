namespace Welvevex.Matchreporting.Client.Infrastructure.Routes;

public static class ReportingEndpoint
{
    public static string GetRequestRoute(Type requestType) => $"api/requests/{requestType.FullName}";

    /// <summary>The server route that streams a stored file; it needs no token.</summary>
    public static string GetFileRoute(Guid reportId, Guid fileId, string filename)
        => $"api/files/{reportId}/{fileId}/{Uri.EscapeDataString(filename)}";
}
