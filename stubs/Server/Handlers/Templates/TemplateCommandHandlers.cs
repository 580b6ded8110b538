// Stand-in for the backend: creating, editing, deleting and snapshotting templates.
using FluentValidation.Results;
using MediatR;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Commands;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Validators;
using Welvevex.Matchreporting.Application.Wrapper;
using IResult = Welvevex.Matchreporting.Application.Wrapper.IResult;
using Welvevex.Matchreporting.Stubs.Server.Store;

namespace Welvevex.Matchreporting.Stubs.Server.Handlers.Templates;

public class CreateOrEditTemplateHandler : IRequestHandler<CreateOrEditTemplateCommand, IResult<Guid>>
{
    private readonly StubStore _store;

    public CreateOrEditTemplateHandler(StubStore store) => _store = store;

    public Task<IResult<Guid>> Handle(CreateOrEditTemplateCommand request, CancellationToken cancellationToken)
    {
        ValidationResult validation = new CreateOrEditTemplateCommandValidator().Validate(request);
        if (!validation.IsValid)
        {
            return Task.FromResult<IResult<Guid>>(Result<Guid>.Fail(validation.Errors.Select(e => e.ErrorMessage).ToArray()));
        }
        lock (_store.Sync)
        {
            StoredTemplate? template;
            if (request.TemplateId is null)
            {
                template = new StoredTemplate { TemplateId = Guid.NewGuid() };
                _store.Templates.Add(template.TemplateId, template);
            }
            else if (!_store.Templates.TryGetValue(request.TemplateId.Value, out template))
            {
                return Task.FromResult<IResult<Guid>>(Result<Guid>.Fail("The template does not exist."));
            }
            template.Title = request.Title;
            template.Description = request.Description;
            template.Prefix = request.Prefix;
            template.Form = request.Form.DeepCopy();
            return Task.FromResult<IResult<Guid>>(Result<Guid>.Success(template.TemplateId, request.TemplateId is null ? "Template created." : "Template saved."));
        }
    }
}

public class DeleteTemplateHandler : IRequestHandler<DeleteTemplateCommand, IResult>
{
    private readonly StubStore _store;

    public DeleteTemplateHandler(StubStore store) => _store = store;

    public Task<IResult> Handle(DeleteTemplateCommand request, CancellationToken cancellationToken)
    {
        lock (_store.Sync)
        {
            return Task.FromResult<IResult>(_store.Templates.Remove(request.TemplateId)
                ? Result.Success("Template deleted.")
                : Result.Fail("The template does not exist."));
        }
    }
}

public class MakeSnapshotHandler : IRequestHandler<MakeSnapshotCommand, IResult<int>>
{
    private readonly StubStore _store;

    public MakeSnapshotHandler(StubStore store) => _store = store;

    /// <summary>The stored form becomes the next version; a title, description or prefix not given comes from the template.</summary>
    public Task<IResult<int>> Handle(MakeSnapshotCommand request, CancellationToken cancellationToken)
    {
        lock (_store.Sync)
        {
            if (!_store.Templates.TryGetValue(request.TemplateId, out StoredTemplate? template))
            {
                return Task.FromResult<IResult<int>>(Result<int>.Fail("The template does not exist."));
            }
            StoredSnapshot snapshot = new()
            {
                TemplateId = template.TemplateId,
                Version = template.Snapshots.Select(s => s.Version).DefaultIfEmpty(0).Max() + 1,
                Title = string.IsNullOrWhiteSpace(request.Title) ? template.Title : request.Title,
                Description = request.Description ?? template.Description,
                Prefix = request.Prefix ?? template.Prefix,
                Form = template.Form.DeepCopy()
            };
            template.Snapshots.Add(snapshot);
            return Task.FromResult<IResult<int>>(Result<int>.Success(snapshot.Version, $"Snapshot version {snapshot.Version} made."));
        }
    }
}
