using System.Net.Http.Headers;
using System.Security.Claims;
using MediatR;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Welvevex.Matchreporting.Client.Extensions;
using Welvevex.Matchreporting.Stubs.Server.Identity;

namespace Welvevex.Matchreporting.Tests.Helpers;

/// <summary>The backend stand-in run in-process; one per test class that needs it.</summary>
public class StandInFactory : WebApplicationFactory<Program>
{
    public SignInStandIn SignIn => Services.GetRequiredService<SignInStandIn>();

    /// <summary>An HttpClient on the stand-in carrying an access token of the user, or none.</summary>
    public HttpClient ClientFor(string? sub)
    {
        HttpClient client = CreateClient();
        if (sub is not null)
        {
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SignIn.IssueAccessToken(SignIn.FindUser(sub)!));
        }
        return client;
    }

    /// <summary>
    /// A bunit context built by the client's own registration, its forwarder pointed at this
    /// stand-in, signed in as the user (or signed out for null).
    /// </summary>
    public BunitContext PageContext(string? sub)
    {
        BunitContext context = new();
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Services.AddClientServices("http://localhost/", new ConfigurationBuilder().Build());
        HttpClient client = ClientFor(sub);
        context.Services.AddScoped(_ => client);
        BunitAuthorizationContext authorization = context.AddAuthorization();
        StandInUser? user = SignIn.FindUser(sub);
        if (user is not null)
        {
            authorization.SetAuthorized(user.Name);
            authorization.SetRoles(user.Roles.ToArray());
            authorization.SetClaims(new Claim("sub", user.Sub), new Claim("name", user.Name));
            authorization.SetPolicies(ClientServiceExtensions.UserPolicy);
        }
        // Tooltips, menus and pickers need a popover provider rendered, as the layout does.
        context.Render<MudBlazor.MudPopoverProvider>();
        return context;
    }

    public async Task<TResponse> Send<TResponse>(string? sub, IRequest<TResponse> request)
    {
        await using BunitContext context = PageContext(sub);
        return await context.Services.GetRequiredService<IMediator>().Send(request);
    }
}
