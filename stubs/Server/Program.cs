// Stand-in for the backend: hosts the built client, answers api/requests/{type} through its own
// MediatR handlers, and holds the sign-in stand-in.
using Welvevex.Matchreporting.Stubs.Server;
using Welvevex.Matchreporting.Stubs.Server.Handlers.Clubcenter;
using Welvevex.Matchreporting.Stubs.Server.Handlers.Reporting;
using Welvevex.Matchreporting.Stubs.Server.Identity;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
// Serves the client straight from its build output, in any environment.
builder.WebHost.UseStaticWebAssets();
builder.Services.AddStandInServices(builder.Configuration);

WebApplication app = builder.Build();
app.UseBlazorFrameworkFiles();
app.UseStaticFiles();
app.UseAuthentication();
app.UseAuthorization();
app.MapSignIn();
app.MapRequests();
app.MapDownloadItemUpload();
app.MapDocuments();
app.MapReportFiles();
app.AllowStorageUploadsFromApp();
app.MapFallbackToFile("index.html");
app.Run();

public partial class Program
{
}
