using System.Text.Json;

namespace Welvevex.Matchreporting.Application.Features.Reporting.Models;

/// <summary>Deep copies of the reporting models through their JSON form, runtime subtypes included.</summary>
public static class ReportingJson
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);

    public static T Copy<T>(T value) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value, Options), Options)!;
}
