// Stand-in for the backend: paging and sorting shared by every paged query.
//
// Usage: items.ToPage(query.PageNumber, query.PageSize, query.OrderBy) or, to map the page,
// items.ToPage(pageNumber, pageSize, orderBy, item => new Response { ... }).
// - OrderBy holds "Path Direction" strings as the client's GetOrderBy() sends them, for example
//   "Name Ascending" or "HomeTeam.NameAbbr Descending". The path is a dot-separated property path
//   on the item type T, read by reflection (a null on the way sorts first); Direction is
//   "Ascending" or "Descending" (missing means Ascending). Several strings sort by the first, then
//   the next. A blank label is skipped; an unknown property gives a failed result naming it.
// - Sort on the item before mapping when labels name the unmapped type; WithoutPrefix("Match.")
//   turns labels relative to a wrapper ("Match.DateUTC") into labels on the item ("DateUTC").
// - PageNumber is zero-based, as MudTable counts pages; a PageSize of 0 or less returns everything.
using System.Reflection;
using Welvevex.Matchreporting.Application.Wrapper;

namespace Welvevex.Matchreporting.Stubs.Server.Handlers;

public static class Paging
{
    public static PaginatedResult<T> ToPage<T>(this IEnumerable<T> items, int pageNumber, int pageSize, IEnumerable<string>? orderBy)
        => items.ToPage(pageNumber, pageSize, orderBy, item => item);

    public static PaginatedResult<TOut> ToPage<T, TOut>(this IEnumerable<T> items, int pageNumber, int pageSize,
        IEnumerable<string>? orderBy, Func<T, TOut> map)
    {
        List<T> list = items.ToList();
        IOrderedEnumerable<T>? ordered = null;
        foreach (string label in orderBy ?? Enumerable.Empty<string>())
        {
            string[] parts = label.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                continue;
            }
            List<PropertyInfo>? path = ResolvePath(typeof(T), parts[0]);
            if (path is null)
            {
                return PaginatedResult<TOut>.Fail($"Cannot sort by '{parts[0]}'.");
            }
            bool descending = parts.Length > 1 && parts[1].Equals("Descending", StringComparison.OrdinalIgnoreCase);
            Func<T, object?> key = item => Read(item, path);
            ordered = (ordered, descending) switch
            {
                (null, false) => list.OrderBy(key, Comparer<object?>.Default),
                (null, true) => list.OrderByDescending(key, Comparer<object?>.Default),
                (_, false) => ordered.ThenBy(key, Comparer<object?>.Default),
                (_, true) => ordered.ThenByDescending(key, Comparer<object?>.Default)
            };
        }
        IEnumerable<T> sorted = ordered ?? (IEnumerable<T>)list;
        IEnumerable<T> page = pageSize > 0 ? sorted.Skip(Math.Max(pageNumber, 0) * pageSize).Take(pageSize) : sorted;
        return PaginatedResult<TOut>.Success(page.Select(map).ToList(), list.Count, pageNumber, pageSize);
    }

    /// <summary>Drops a leading prefix such as "Match." from each label.</summary>
    public static IEnumerable<string> WithoutPrefix(this IEnumerable<string>? orderBy, string prefix)
        => (orderBy ?? Enumerable.Empty<string>()).Select(label =>
            label.TrimStart().StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? label.TrimStart()[prefix.Length..] : label);

    /// <summary>True when the search is blank or any text contains it, ignoring case.</summary>
    public static bool Matches(string? search, params object?[] texts)
        => string.IsNullOrWhiteSpace(search)
           || texts.Any(text => text?.ToString()?.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase) == true);

    private static List<PropertyInfo>? ResolvePath(Type type, string path)
    {
        List<PropertyInfo> properties = new();
        foreach (string name in path.Split('.'))
        {
            PropertyInfo? property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property is null)
            {
                return null;
            }
            properties.Add(property);
            type = property.PropertyType;
        }
        return properties;
    }

    private static object? Read(object? item, List<PropertyInfo> path)
    {
        foreach (PropertyInfo property in path)
        {
            if (item is null)
            {
                return null;
            }
            item = property.GetValue(item);
        }
        return item;
    }
}
