// Stand-in for the backend: the data it holds, in memory for the life of the process. Each area
// adds its own part of this class.
namespace Welvevex.Matchreporting.Stubs.Server.Store;

public partial class StubStore
{
    /// <summary>One lock for every change, so concurrent requests see whole updates.</summary>
    public object Sync { get; } = new();
}
