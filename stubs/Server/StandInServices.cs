// Stand-in for the backend: its service registration, shared by Program.cs and the tests.
using Welvevex.Matchreporting.Stubs.Server.Identity;
using Welvevex.Matchreporting.Stubs.Server.Store;

namespace Welvevex.Matchreporting.Stubs.Server;

public static class StandInServices
{
    public static IServiceCollection AddStandInServices(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddSingleton(new SignInStandIn(configuration.GetSection("Users").Get<List<StandInUser>>() ?? new()));
        services.AddSingleton<StubStore>();
        services.AddSingleton<FileStorage>();
        services.AddHttpContextAccessor();
        services.AddScoped(provider => provider.GetRequiredService<SignInStandIn>()
            .CurrentUser(provider.GetRequiredService<IHttpContextAccessor>().HttpContext?.User));
        services.AddAuthentication(AccessTokenHandler.SchemeName)
            .AddScheme<Microsoft.AspNetCore.Authentication.AuthenticationSchemeOptions, AccessTokenHandler>(AccessTokenHandler.SchemeName, null);
        services.AddAuthorization();
        services.AddMediatR(config => config.RegisterServicesFromAssembly(typeof(StandInServices).Assembly));
        return services;
    }
}
