namespace Welvevex.Matchreporting.Client.Infrastructure.Routes;

public static class ReportingEndpoint
{
    public static string GetRequestRoute(Type requestType) => $"api/requests/{requestType.FullName}";

    /// <summary>The server route that streams a stored file; it needs no token.</summary>
    public static string GetFileRoute(Guid reportId, Guid fileId, string filename)
        => $"api/files/{reportId}/{fileId}/{Uri.EscapeDataString(filename)}";

    /// <summary>A document of one match: "matchoverview", "indictment/home" or "indictment/away".</summary>
    public static string GetDocumentRoute(int matchId, string document) => $"api/documents/matches/{matchId}/{document}";
}
