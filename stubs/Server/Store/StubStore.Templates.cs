// Stand-in for the backend: the templates and their snapshots.
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;

namespace Welvevex.Matchreporting.Stubs.Server.Store;

public class StoredTemplate
{
    public Guid TemplateId { get; set; }
    public string Title { get; set; } = "";
    public string? Description { get; set; }
    public string? Prefix { get; set; }
    public FormModel Form { get; set; } = new();
    /// <summary>Version 1 first; a snapshot never changes once taken.</summary>
    public List<StoredSnapshot> Snapshots { get; } = new();
}

public class StoredSnapshot
{
    public Guid TemplateId { get; set; }
    public int Version { get; set; }
    public string Title { get; set; } = "";
    public string? Description { get; set; }
    public string? Prefix { get; set; }
    public FormModel Form { get; set; } = new();
}

public partial class StubStore
{
    public Dictionary<Guid, StoredTemplate> Templates { get; } = new();

    /// <summary>The snapshot, or null; read it under Sync.</summary>
    public StoredSnapshot? FindSnapshot(Guid templateId, int version)
        => Templates.TryGetValue(templateId, out StoredTemplate? template)
            ? template.Snapshots.FirstOrDefault(s => s.Version == version)
            : null;
}
