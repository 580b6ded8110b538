using System.Text.Json;

namespace Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;

/// <summary>
/// Deep copy and deep value equality of the template models through their JSON form, which
/// carries every nested list, the runtime subtypes and the predicate values' types.
/// </summary>
public static class TemplateJson
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);

    public static T Copy<T>(T value) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value, Options), Options)!;

    public static bool SameValue<T>(T? left, T? right)
        => ReferenceEquals(left, right)
           || (left is not null && right is not null && JsonSerializer.Serialize(left, Options) == JsonSerializer.Serialize(right, Options));
}
