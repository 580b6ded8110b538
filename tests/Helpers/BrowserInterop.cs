using Microsoft.JSInterop;
using Microsoft.JSInterop.Infrastructure;

namespace Welvevex.Matchreporting.Tests.Helpers;

/// <summary>
/// JS interop handlers for a bunit context: the browser's localStorage as a dictionary (so
/// preferences survive a re-render, as they survive a reload), and a saveAsFile that keeps the
/// saved files.
/// </summary>
public static class BrowserInterop
{
    /// <summary>The context's localStorage; keys map to the JSON Blazored.LocalStorage writes.</summary>
    public static Dictionary<string, string> UseLocalStorage(this BunitJSInterop interop)
    {
        Dictionary<string, string> storage = new();
        interop.AddInvocationHandler(new Handler<string?>("localStorage.getItem", args => storage.GetValueOrDefault((string)args[0]!)));
        interop.AddInvocationHandler(new Handler<bool>("localStorage.hasOwnProperty", args => storage.ContainsKey((string)args[0]!)));
        interop.AddInvocationHandler(new Handler<IJSVoidResult>("localStorage.setItem", args => storage[(string)args[0]!] = (string)args[1]!));
        interop.AddInvocationHandler(new Handler<IJSVoidResult>("localStorage.removeItem", args => storage.Remove((string)args[0]!)));
        return storage;
    }

    /// <summary>
    /// The files passed to saveAsFile, by file name. With <paramref name="complete"/> false the
    /// call never returns, as a download still running.
    /// </summary>
    public static Dictionary<string, byte[]> UseSaveAsFile(this BunitJSInterop interop, bool complete = true)
    {
        Dictionary<string, byte[]> files = new();
        interop.AddInvocationHandler(new Handler<IJSVoidResult>("saveAsFile", args =>
        {
            using MemoryStream copy = new();
            ((DotNetStreamReference)args[1]!).Stream.CopyTo(copy);
            files[(string)args[0]!] = copy.ToArray();
            return null;
        }, complete));
        return files;
    }

    private sealed class Handler<TResult> : JSRuntimeInvocationHandlerBase<TResult>
    {
        private readonly Func<IReadOnlyList<object?>, object?> _answer;
        private readonly bool _complete;

        public Handler(string identifier, Func<IReadOnlyList<object?>, object?> answer, bool complete = true)
            : base(invocation => invocation.Identifier == identifier, isCatchAllHandler: false)
        {
            _answer = answer;
            _complete = complete;
        }

        protected override Task<TResult> HandleAsync(JSRuntimeInvocation invocation)
        {
            object? result = _answer(invocation.Arguments);
            Task<TResult> pending = base.HandleAsync(invocation);
            return _complete ? Task.FromResult(result is TResult typed ? typed : default!) : pending;
        }
    }
}
