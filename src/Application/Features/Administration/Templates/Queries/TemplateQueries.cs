using MediatR;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Application.Wrapper;

namespace Welvevex.Matchreporting.Application.Features.Administration.Templates.Queries;

/// <summary>
/// One page of templates with their snapshots. OrderBy labels: TemplateId, Title, Description,
/// Snapshots. A blank SearchString means no filter.
/// </summary>
public class GetPagedTemplatesQuery : IRequest<PaginatedResult<TemplateResponseItem>>
{
    /// <summary>Zero-based.</summary>
    public int PageNumber { get; set; }

    public int PageSize { get; set; }

    public string[] OrderBy { get; set; } = Array.Empty<string>();

    public string SearchString { get; set; }

    /// <summary>Only templates with at least one snapshot.</summary>
    public bool WithSnapshotsOnly { get; set; }
}

public class TemplateResponseItem
{
    public Guid TemplateId { get; set; }

    public string Title { get; set; }

    public string Description { get; set; }

    /// <summary>In version order.</summary>
    public IEnumerable<SnapshotResponseItem> Snapshots { get; set; } = Array.Empty<SnapshotResponseItem>();
}

public class SnapshotResponseItem
{
    public Guid TemplateId { get; set; }

    public int Version { get; set; }

    public string Title { get; set; }
}

/// <summary>All snapshots of one template. OrderBy labels: Version, VersionTitle.</summary>
public class GetSnapshotsForTemplateQuery : IRequest<IResult<IEnumerable<SnapshotResponseItem>>>
{
    public GetSnapshotsForTemplateQuery(Guid templateId)
    {
        TemplateId = templateId;
    }

    public Guid TemplateId { get; set; }

    public string[] OrderBy { get; set; } = Array.Empty<string>();

    public string SearchString { get; set; }
}

public class GetTemplateByIdQuery : IRequest<IResult<GetTemplateByIdResponse>>
{
    public Guid TemplateId { get; set; }
}

public class GetTemplateByIdResponse
{
    public Guid TemplateId { get; set; }

    public string Title { get; set; }

    public string Description { get; set; }

    public string Prefix { get; set; }

    public FormModel Form { get; set; }
}

public class GetTemplateSnapshotByIdQuery : IRequest<IResult<GetTemplateSnapshotByIdResponse>>
{
    public Guid TemplateId { get; set; }

    public int Version { get; set; }
}

/// <summary>A snapshot: the template's texts and form as they were when it was taken.</summary>
public class GetTemplateSnapshotByIdResponse : GetTemplateByIdResponse
{
    public int Version { get; set; }
}
