/*
 * Checks the client-server wiring through the factory. A request without a handler comes back as a
 * failed result with a 404 message, and the same request sent with a null user gets 401. bUnit
 * renders the main layout and the toolbar for a signed-in user. IClassFixture shares one factory
 * across these tests.
 */
using MediatR;
using Welvevex.Matchreporting.Application.Wrapper;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Welvevex.Matchreporting.Client.Shared.Common;
using Welvevex.Matchreporting.Client.Shared.Layouts;
using Welvevex.Matchreporting.Tests.Helpers;

namespace Welvevex.Matchreporting.Tests;

public class WireTests : IClassFixture<StandInFactory>
{
    private readonly StandInFactory _factory;

    public WireTests(StandInFactory factory) => _factory = factory;

    /// <summary>A request type the backend does not know.</summary>
    public class UnknownQuery : IRequest<IResult<string>>
    {
    }

    [Fact]
    public async Task A_request_the_server_refuses_comes_back_as_a_failed_result()
    {
        IResult<string> unknown = await _factory.Send("admin", new UnknownQuery());
        IResult<string> signedOut = await _factory.Send(null, new UnknownQuery());

        Assert.False(unknown.Succeeded);
        // Single also requires that exactly one message came back.
        Assert.Contains("404", unknown.Messages.Single());
        Assert.False(signedOut.Succeeded);
        Assert.Contains("401", signedOut.Messages.Single());
    }

    [Fact]
    public async Task The_signed_in_user_reaches_the_layout()
    {
        // "await using" disposes the bUnit context and the services it holds when the test ends.
        await using BunitContext context = _factory.PageContext("home");
        IRenderedComponent<MainLayout> layout = context.Render<MainLayout>();

        Assert.Contains("Hanna Home", layout.Markup);
        Assert.Contains("Log out", layout.Markup);
    }

    [Fact]
    public async Task The_page_toolbar_goes_back_to_the_url_it_is_given()
    {
        await using BunitContext context = _factory.PageContext("admin");
        IRenderedComponent<PageToolbar> toolbar = context.Render<PageToolbar>(parameters => parameters
            .Add(p => p.Title, "Matches")
            .Add(p => p.OverwriteGoBackUrl, "/Administration/tournaments"));

        // Clicks the first button in the toolbar markup.
        toolbar.Find("button").Click();

        // The expected URI is the given relative URL resolved against the localhost base.
        Assert.Equal("http://localhost/Administration/tournaments", context.Services.GetRequiredService<NavigationManager>().Uri);
    }
}
