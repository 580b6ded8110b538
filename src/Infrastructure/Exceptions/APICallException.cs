using Welvevex.Matchreporting.Application.Wrapper;

namespace Welvevex.Matchreporting.Client.Infrastructure.Exceptions;

/// <summary>A call to the backend or the file storage that did not succeed.</summary>
public class APICallException : Exception
{
    public APICallException(IResult? result, Exception? innerException)
        : base(string.Join(" ", result?.Messages ?? new List<string>()), innerException)
    {
    }
}
