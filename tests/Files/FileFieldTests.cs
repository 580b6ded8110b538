/*
 * Tests the report page's file field from upload to download. The page asks the backend for a
 * write SAS, uploads the file to blob storage and saves the returned descriptor with the answer
 * row. The first test then reads the row back by query, fetches the bytes through the file route
 * without a token and checks the blob's metadata. Other tests send CreateNewFileSASCommand
 * directly to check size, content type and role limits, mark a report submitted to make an upload
 * fail, and use a SAS URL to show that it only writes its own blob. Each test creates its own
 * sample report, so tests do not share answers.
 */
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Reporting.Commands;
using Welvevex.Matchreporting.Application.Features.Reporting.Models.Answers;
using Welvevex.Matchreporting.Application.Features.Reporting.Queries;
using Welvevex.Matchreporting.Client.Infrastructure.Routes;
using Welvevex.Matchreporting.Core.Enums;
using Welvevex.Matchreporting.Stubs.Server.Handlers.Reporting;
using Welvevex.Matchreporting.Stubs.Server.Store;
using Welvevex.Matchreporting.Tests.Helpers;
using Welvevex.Matchreporting.Tests.Reporting;
using ReportPage = Welvevex.Matchreporting.Client.Pages.Reports.Report;

namespace Welvevex.Matchreporting.Tests.Files;

/// <summary>
/// The sample report's file field "Photos" (at most 2 files of 1000 bytes, no video size) through
/// the report page, the wire, Azurite and the file route.
/// </summary>
public class FileFieldTests : IClassFixture<StandInFactory>
{
    private static readonly TimeSpan Slow = TimeSpan.FromSeconds(15);
    private readonly StandInFactory _factory;

    public FileFieldTests(StandInFactory factory) => _factory = factory;

    /// <summary>
    /// FindComponent throws until an InputFile exists, so WaitForAssertion retries until the field
    /// has rendered.
    /// </summary>
    private static IRenderedComponent<ReportPage> Open(BunitContext context, SampleReport sample)
    {
        var page = context.Render<ReportPage>(p => p.Add(x => x.ReportId, sample.ReportId));
        page.WaitForAssertion(() => page.FindComponent<InputFile>(), Slow);
        return page;
    }

    /// <summary>
    /// Byte i is i*7 cut to a byte, so i=37 gives 259 and is stored as 3; calling it again with the
    /// same size rebuilds the expected download.
    /// </summary>
    private static byte[] Bytes(int size) => Enumerable.Range(0, size).Select(i => (byte)(i * 7)).ToArray();

    private static InputFileContent Png(int size, string name = "pitch.png")
        => InputFileContent.CreateFromBinary(Bytes(size), name, contentType: "image/png");

    /// <summary>
    /// Gives the messages of every snackbar shown in this context so far.
    /// </summary>
    private static IEnumerable<string> Snackbars(BunitContext context)
        => context.Services.GetRequiredService<ISnackbar>().ShownSnackbars.Select(s => s.Message);

    [Fact]
    public async Task An_attached_file_uploads_to_storage_is_saved_with_the_row_and_comes_back_through_the_file_route()
    {
        SampleReport sample = _factory.CreateReport();
        await using BunitContext context = _factory.PageContext("home");
        var page = Open(context, sample);
        // The name has a "../" part and a space; the saved descriptor must keep only "pitch
        // photo.png".
        page.FindComponent<InputFile>().UploadFiles(Png(600, "../pitch photo.png"));

        // "1 File" appears once the upload has finished, and by then no "Uploading" text may be
        // left.
        page.WaitForAssertion(() => Assert.Contains("1 File", page.Markup), Slow);
        Assert.DoesNotContain("Uploading", page.Markup);
        // The click is retried until the save button is enabled; the button turning disabled again
        // marks the save as done.
        page.WaitForAssertion(() => page.Find("button[aria-label=save]:not([disabled])").Click(), Slow);
        page.WaitForAssertion(() => Assert.True(page.Find("button[aria-label=save]").HasAttribute("disabled")), Slow);
        var rows = await _factory.Send("home", new GetQuestionAnswersByIdQuery { ReportId = sample.ReportId, QuestionId = sample.Simple });
        // The query must return exactly one row whose file field holds exactly one descriptor.
        FileDescriptorModel saved = Assert.Single((IEnumerable<FileDescriptorModel>)Assert.Single(rows.Data.Rows!).Data.Retrieve(sample.File)!);
        Assert.Equal(("pitch photo.png", "image/png", 600L), (saved.Filename, saved.ContentType, saved.Size));

        // The route streams the stored bytes with their type, with no token.
        HttpResponseMessage response = await _factory.ClientFor(null).GetAsync(ReportingEndpoint.GetFileRoute(sample.ReportId, saved.FileId, saved.Filename));
        Assert.Equal("image/png", response.Content.Headers.ContentType!.MediaType);
        // The route must return exactly the 600 bytes that were generated.
        Assert.Equal(Bytes(600), await response.Content.ReadAsByteArrayAsync());

        // The blob carries the descriptor as metadata.
        BlobProperties properties = await Blob(sample.ReportId, saved.FileId).GetPropertiesAsync();
        Assert.Equal(saved.FileId.ToString(), properties.Metadata["FileId"]);
        // The filename is compared after unescaping, so it may be stored URL-encoded because of
        // the space.
        Assert.Equal("pitch photo.png", Uri.UnescapeDataString(properties.Metadata["Filename"]));
        Assert.Equal(("image/png", "600"), (properties.Metadata["ContentType"], properties.Metadata["Size"]));

        // Reloaded, the field shows the saved file; the viewer links it for download.
        await using BunitContext again = _factory.PageContext("home");
        // A second context starts without the first one's state, so the field must be filled from
        // the saved row; its dialog provider hosts the file viewer.
        var dialogs = again.Render<MudDialogProvider>();
        var reloaded = Open(again, sample);
        reloaded.WaitForAssertion(() => Assert.Contains("1 File", reloaded.Markup), Slow);
        // The button showing the file count opens the viewer, which lists the size and the
        // download link.
        reloaded.FindAll("button").First(b => b.TextContent.Contains("1 File")).Click();
        dialogs.WaitForAssertion(() => Assert.Contains("600 B", dialogs.Markup), Slow);
        Assert.Contains(ReportingEndpoint.GetFileRoute(sample.ReportId, saved.FileId, saved.Filename), dialogs.Markup);
    }

    [Fact]
    public async Task A_file_over_the_limit_is_refused_with_a_message_and_the_server_refuses_it_and_videos_by_their_own_limit()
    {
        SampleReport sample = _factory.CreateReport();
        await using BunitContext context = _factory.PageContext("home");
        var page = Open(context, sample);

        // Both files are sent in one call: 1001 bytes is over the 1000-byte limit and is refused
        // in the page, while exactly 1000 fits, so one file is listed.
        page.FindComponent<InputFile>().UploadFiles(Png(1001, "huge.png"), Png(1000, "fits.png"));

        page.WaitForAssertion(() => Assert.Contains("1 File", page.Markup), Slow);
        // The refusal names the file and the limit.
        Assert.Contains(Snackbars(context), m => m.Contains("huge.png") && m.Contains("1000 B"));

        // The server checks the same limit: a size of 1001 fails and 1000 passes.
        CreateNewFileSASCommand command = new() { ReportId = sample.ReportId, QuestionId = sample.Simple, FieldId = sample.File, ContentType = "image/png", UntrustedFilename = "a.png", Size = 1001 };
        Assert.False((await _factory.Send("home", command)).Succeeded);
        command.Size = 1000;
        Assert.True((await _factory.Send("home", command)).Succeeded);
        // The sample's video limit is 0, so the same size as a video is refused.
        command.ContentType = "video/mp4";
        Assert.False((await _factory.Send("home", command)).Succeeded);
        // A reader may not add files.
        command.ContentType = "image/png";
        Assert.False((await _factory.Send("away", command)).Succeeded);
    }

    [Fact]
    public async Task A_refused_upload_ends_with_a_message_and_is_not_left_uploading()
    {
        SampleReport sample = _factory.CreateReport();
        await using BunitContext context = _factory.PageContext("home");
        var page = Open(context, sample);
        StubStore store = _factory.Services.GetRequiredService<StubStore>();
        // The report is marked Submitted while holding the store's Sync lock, after the page
        // already shows an editable field, so the upload fails only once it is started.
        lock (store.Sync)
        {
            store.FindReport(sample.ReportId)!.Status = ReportStatus.Submitted;
        }

        page.FindComponent<InputFile>().UploadFiles(Png(10));

        // The failure must end in a snackbar rather than leave the field waiting.
        page.WaitForAssertion(() => Assert.Contains(Snackbars(context), m => m.Contains("was not uploaded") && m.Contains("in progress")), Slow);
        Assert.DoesNotContain("Uploading", page.Markup);
        Assert.DoesNotContain("1 File", page.Markup);
    }

    [Fact]
    public async Task The_SAS_writes_only_its_own_new_blob()
    {
        SampleReport sample = _factory.CreateReport();
        var created = await _factory.Send("home", new CreateNewFileSASCommand
        {
            ReportId = sample.ReportId, QuestionId = sample.Simple, FieldId = sample.File, ContentType = "application/pdf", UntrustedFilename = @"C:\docs\plan.pdf", Size = 3
        });
        // Only the last part of the Windows path is kept as the filename.
        Assert.Equal("plan.pdf", created.Data.Filename);
        Uri sas = new(created.Data.UriWithSAS);
        // Built from the SAS URL alone, the client points at the blob the server named and has
        // only the signature to authenticate with.
        BlobClient own = new(sas);
        Assert.Equal(ReportFiles.BlobName(sample.ReportId, created.Data.FileId), own.Name);

        // The upload succeeds because the signature grants create and write on this blob.
        await own.UploadAsync(BinaryData.FromBytes(new byte[] { 1, 2, 3 }));

        // Neither read nor list with it, nor write another blob with its signature.
        Assert.Equal(403, (await Assert.ThrowsAsync<RequestFailedException>(() => own.DownloadContentAsync())).Status);
        // Putting another Guid in place of the FileId keeps the signature but names a different
        // blob, which storage rejects with 403.
        BlobClient other = new(new UriBuilder(sas) { Path = sas.AbsolutePath.Replace(created.Data.FileId.ToString(), Guid.NewGuid().ToString()) }.Uri);
        Assert.Equal(403, (await Assert.ThrowsAsync<RequestFailedException>(() => other.UploadAsync(BinaryData.FromBytes(new byte[] { 4 })))).Status);
        var query = System.Web.HttpUtility.ParseQueryString(sas.Query);
        // "cw" grants create and write only, so reading and listing fail.
        Assert.Equal("cw", query["sp"]);
        // The expiry lies in the future and at most sixteen minutes ahead.
        Assert.InRange(DateTimeOffset.Parse(query["se"]!), DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddMinutes(16));
        // Read back with the storage service's own client, the blob holds the three bytes written
        // through the SAS.
        Assert.Equal(new byte[] { 1, 2, 3 }, (await Blob(sample.ReportId, created.Data.FileId).DownloadContentAsync()).Value.Content.ToArray());
        // The file route answers 404 for a file id it does not know.
        Assert.Equal(System.Net.HttpStatusCode.NotFound, (await _factory.ClientFor(null).GetAsync(ReportingEndpoint.GetFileRoute(sample.ReportId, Guid.NewGuid(), "x.pdf"))).StatusCode);
    }

    /// <summary>
    /// Gives a client for a report file's blob, using the container and blob naming from
    /// ReportFiles.
    /// </summary>
    private BlobClient Blob(Guid reportId, Guid fileId)
        => _factory.Services.GetRequiredService<FileStorage>().Service.GetBlobContainerClient(ReportFiles.Container).GetBlobClient(ReportFiles.BlobName(reportId, fileId));
}
