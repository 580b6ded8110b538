using MediatR;
using Welvevex.Matchreporting.Application.Wrapper;

namespace Welvevex.Matchreporting.Application.Features.Reporting.Commands;

/// <summary>Names a new file of a file field and returns a URI that may write it.</summary>
public class CreateNewFileSASCommand : IRequest<IResult<CreateNewFileSASResponse>>
{
    public Guid ReportId { get; set; }

    public Guid QuestionId { get; set; }

    public Guid FieldId { get; set; }

    public string ContentType { get; set; }

    public string UntrustedFilename { get; set; }

    public long Size { get; set; }
}

public class CreateNewFileSASResponse
{
    public string UriWithSAS { get; set; }

    public Guid FileId { get; set; }

    public string Filename { get; set; }

    public string ContentType { get; set; }

    public long Size { get; set; }
}
