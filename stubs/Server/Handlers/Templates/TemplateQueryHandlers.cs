// Stand-in for the backend: listing templates and snapshots and reading one of either.
using MediatR;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Queries;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Stubs.Server.Store;

namespace Welvevex.Matchreporting.Stubs.Server.Handlers.Templates;

internal static class TemplateListing
{
    public static bool Contains(string? text, string search) => text?.Contains(search, StringComparison.OrdinalIgnoreCase) == true;

    public static bool Matches(StoredTemplate template, string search) => Contains(template.Title, search) || Contains(template.Description, search);

    /// <summary>Sorts by the first "Label Direction" entry whose label has a key; unsorted otherwise.</summary>
    public static IEnumerable<T> Sort<T>(IEnumerable<T> items, string[]? orderBy, IReadOnlyDictionary<string, Func<T, IComparable?>> keys)
    {
        foreach (string entry in orderBy ?? Array.Empty<string>())
        {
            string[] parts = entry.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 0 && keys.TryGetValue(parts[0], out Func<T, IComparable?>? key))
            {
                bool descending = parts.Length > 1 && parts[1].StartsWith("Desc", StringComparison.OrdinalIgnoreCase);
                return descending ? items.OrderByDescending(key) : items.OrderBy(key);
            }
        }
        return items;
    }

    public static SnapshotResponseItem ToItem(StoredSnapshot snapshot) => new() { TemplateId = snapshot.TemplateId, Version = snapshot.Version, Title = snapshot.Title };
}

public class GetPagedTemplatesHandler : IRequestHandler<GetPagedTemplatesQuery, PaginatedResult<TemplateResponseItem>>
{
    private static readonly Dictionary<string, Func<StoredTemplate, IComparable?>> Keys = new()
    {
        ["TemplateId"] = t => t.TemplateId,
        ["Title"] = t => t.Title,
        ["Description"] = t => t.Description,
        ["Snapshots"] = t => t.Snapshots.Count
    };

    private readonly StubStore _store;

    public GetPagedTemplatesHandler(StubStore store) => _store = store;

    public Task<PaginatedResult<TemplateResponseItem>> Handle(GetPagedTemplatesQuery request, CancellationToken cancellationToken)
    {
        lock (_store.Sync)
        {
            IEnumerable<StoredTemplate> templates = _store.Templates.Values;
            if (request.WithSnapshotsOnly)
            {
                templates = templates.Where(t => t.Snapshots.Count > 0);
            }
            if (!string.IsNullOrWhiteSpace(request.SearchString))
            {
                templates = templates.Where(t => TemplateListing.Matches(t, request.SearchString));
            }
            List<StoredTemplate> matching = TemplateListing.Sort(templates, request.OrderBy, Keys).ToList();
            int pageSize = request.PageSize > 0 ? request.PageSize : Math.Max(matching.Count, 1);
            List<TemplateResponseItem> page = matching.Skip(request.PageNumber * pageSize).Take(pageSize).Select(t => new TemplateResponseItem
            {
                TemplateId = t.TemplateId,
                Title = t.Title,
                Description = t.Description,
                Snapshots = t.Snapshots.OrderBy(s => s.Version).Select(TemplateListing.ToItem).ToList()
            }).ToList();
            return Task.FromResult(PaginatedResult<TemplateResponseItem>.Success(page, matching.Count, request.PageNumber, pageSize));
        }
    }
}

public class GetSnapshotsForTemplateHandler : IRequestHandler<GetSnapshotsForTemplateQuery, IResult<IEnumerable<SnapshotResponseItem>>>
{
    private static readonly Dictionary<string, Func<StoredSnapshot, IComparable?>> Keys = new()
    {
        ["Version"] = s => s.Version,
        ["VersionTitle"] = s => s.Title
    };

    private readonly StubStore _store;

    public GetSnapshotsForTemplateHandler(StubStore store) => _store = store;

    public Task<IResult<IEnumerable<SnapshotResponseItem>>> Handle(GetSnapshotsForTemplateQuery request, CancellationToken cancellationToken)
    {
        lock (_store.Sync)
        {
            if (!_store.Templates.TryGetValue(request.TemplateId, out StoredTemplate? template))
            {
                return Task.FromResult<IResult<IEnumerable<SnapshotResponseItem>>>(Result<IEnumerable<SnapshotResponseItem>>.Fail("The template does not exist."));
            }
            IEnumerable<StoredSnapshot> snapshots = template.Snapshots;
            // The template list's search: a template it found shows all its snapshots, any other
            // only those whose own texts match.
            if (!string.IsNullOrWhiteSpace(request.SearchString) && !TemplateListing.Matches(template, request.SearchString))
            {
                snapshots = snapshots.Where(s => TemplateListing.Contains(s.Title, request.SearchString) || TemplateListing.Contains(s.Description, request.SearchString));
            }
            List<SnapshotResponseItem> items = TemplateListing.Sort(snapshots, request.OrderBy, Keys).Select(TemplateListing.ToItem).ToList();
            return Task.FromResult<IResult<IEnumerable<SnapshotResponseItem>>>(Result<IEnumerable<SnapshotResponseItem>>.Success(items));
        }
    }
}

public class GetTemplateByIdHandler : IRequestHandler<GetTemplateByIdQuery, IResult<GetTemplateByIdResponse>>
{
    private readonly StubStore _store;

    public GetTemplateByIdHandler(StubStore store) => _store = store;

    public Task<IResult<GetTemplateByIdResponse>> Handle(GetTemplateByIdQuery request, CancellationToken cancellationToken)
    {
        lock (_store.Sync)
        {
            return Task.FromResult<IResult<GetTemplateByIdResponse>>(_store.Templates.TryGetValue(request.TemplateId, out StoredTemplate? template)
                ? Result<GetTemplateByIdResponse>.Success(new GetTemplateByIdResponse
                {
                    TemplateId = template.TemplateId,
                    Title = template.Title,
                    Description = template.Description,
                    Prefix = template.Prefix,
                    Form = template.Form.DeepCopy()
                })
                : Result<GetTemplateByIdResponse>.Fail("The template does not exist."));
        }
    }
}

public class GetTemplateSnapshotByIdHandler : IRequestHandler<GetTemplateSnapshotByIdQuery, IResult<GetTemplateSnapshotByIdResponse>>
{
    private readonly StubStore _store;

    public GetTemplateSnapshotByIdHandler(StubStore store) => _store = store;

    public Task<IResult<GetTemplateSnapshotByIdResponse>> Handle(GetTemplateSnapshotByIdQuery request, CancellationToken cancellationToken)
    {
        lock (_store.Sync)
        {
            StoredSnapshot? snapshot = _store.FindSnapshot(request.TemplateId, request.Version);
            return Task.FromResult<IResult<GetTemplateSnapshotByIdResponse>>(snapshot is null
                ? Result<GetTemplateSnapshotByIdResponse>.Fail("The snapshot does not exist.")
                : Result<GetTemplateSnapshotByIdResponse>.Success(new GetTemplateSnapshotByIdResponse
                {
                    TemplateId = snapshot.TemplateId,
                    Version = snapshot.Version,
                    Title = snapshot.Title,
                    Description = snapshot.Description,
                    Prefix = snapshot.Prefix,
                    Form = snapshot.Form.DeepCopy()
                }));
        }
    }
}
