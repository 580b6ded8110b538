using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Clubcenter.Commands;
using Welvevex.Matchreporting.Application.Features.Clubcenter.Models;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Client.Pages.Clubcenter;
using Welvevex.Matchreporting.Client.Shared.Clubcenter;
using Welvevex.Matchreporting.Core.Enums;
using Welvevex.Matchreporting.Stubs.Server.Store;
using Welvevex.Matchreporting.Tests.Helpers;

namespace Welvevex.Matchreporting.Tests.Clubcenter;

/// <summary>
/// Through the class fixture, all tests share one factory and so one store, which keeps items left
/// by earlier tests; items are found by a unique category, not by count.
/// </summary>
public class DownloadItemTests : IClassFixture<StandInFactory>
{
    /// <summary>Dialogs open and the wire answers asynchronously, on a busy machine.</summary>
    private static readonly TimeSpan Slow = TimeSpan.FromSeconds(20);

    private readonly StandInFactory _factory;

    public DownloadItemTests(StandInFactory factory) => _factory = factory;

    [Fact]
    public async Task An_item_created_with_a_file_and_a_new_category_is_listed_and_its_file_stored()
    {
        // A Guid in "N" format (32 hex digits, no dashes) makes the category new to the store, so
        // the autocomplete has no match and must take the typed text as a new value.
        string category = $"Category {Guid.NewGuid():N}";
        await using BunitContext context = _factory.PageContext("admin");
        (IRenderedComponent<MudDialogProvider> dialogs, IRenderedComponent<View> page) = RenderPage(context);

        // The dialog opens inside the MudDialogProvider rendered next to the page, which is why
        // the modal is awaited on dialogs and not on page.
        page.FindAll("button").First(button => button.TextContent.Contains("Create")).Click();
        IRenderedComponent<CreateItemModal> modal = dialogs.WaitForComponent<CreateItemModal>(Slow);
        // The text fields are taken by position: the first gets the title, the second the
        // description.
        modal.FindComponents<MudTextField<string>>()[0].Find("input").Change("Season rules");
        modal.FindComponents<MudTextField<string>>()[1].Find("input").Change("Rules for the season");
        await TypeCategory(modal.FindComponent<MudAutocomplete<string>>(), category);
        // The twelve characters of text become a twelve-byte file, which the listing later shows
        // as "12 B".
        modal.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("twelve bytes", "rules.txt", contentType: "text/plain"));
        // Ok must be enabled once title, category and file are set and the roles are left as the
        // dialog starts them.
        Assert.False(modal.FindAll("button").Single(button => button.TextContent == "Ok").HasAttribute("disabled"));
        modal.Find("form").Submit();

        // The list refreshes asynchronously after the submit, so only this first check waits; the
        // checks that follow read the markup as it now stands.
        page.WaitForAssertion(() => Assert.Contains(category, page.Markup), Slow);
        Assert.Contains("rules.txt", page.Markup);
        Assert.Contains("12 B", page.Markup);
        // No roles were touched in the dialog, so "Club, Everyone" shows the roles it starts with.
        Assert.Contains("Club, Everyone", page.Markup);
        // Single fails if the submit stored the item twice or not at all.
        DownloadItemModel item = _factory.Services.GetRequiredService<StubStore>().DownloadItems.Single(stored => stored.Category == category);
        // The blob name comes from the stored item, so reading it back proves the bytes reached
        // storage and not only the listing.
        await using Stream stored = await _factory.Services.GetRequiredService<FileStorage>()
            .OpenReadAsync(StubStore.DownloadItemContainer, StubStore.BlobName(item));
        Assert.Equal("twelve bytes", await new StreamReader(stored).ReadToEndAsync());

        // The change dialog offers every role the new item was given, so they can be taken away.
        page.FindAll("tr").Single(row => row.TextContent.Contains(category)).QuerySelector("button")!.Click();
        IRenderedComponent<ChangeDetailsModal> change = dialogs.WaitForComponent<ChangeDetailsModal>(Slow);
        // Clicking the input control opens the select's popover; only then do MudSelectItem
        // components exist to be read.
        change.FindComponent<MudSelect<DownloadItemAccessRole>>().Find("div.mud-input-control").Click();
        change.WaitForAssertion(() => Assert.Subset(
            change.FindComponents<MudSelectItem<DownloadItemAccessRole>>().Select(offered => offered.Instance.Value).ToHashSet(),
            item.AccessRoles.ToHashSet()), Slow);
    }

    [Fact]
    public async Task Changed_details_are_listed_and_the_changed_category_is_offered_when_creating()
    {
        // The item is created by command, so the page starts with a known row whose "Old" category
        // must vanish once it is changed.
        DownloadItemModel item = await CreateAsync($"Old {Guid.NewGuid():N}");
        string category = $"New {Guid.NewGuid():N}";
        await using BunitContext context = _factory.PageContext("admin");
        (IRenderedComponent<MudDialogProvider> dialogs, IRenderedComponent<View> page) = RenderPage(context);
        // The listing loads asynchronously, so the row is waited for before it is searched.
        page.WaitForAssertion(() => Assert.Contains(item.Category, page.Markup), Slow);

        // The first button in the item's row opens its change dialog.
        page.FindAll("tr").Single(row => row.TextContent.Contains(item.Category)).QuerySelector("button")!.Click();
        IRenderedComponent<ChangeDetailsModal> modal = dialogs.WaitForComponent<ChangeDetailsModal>(Slow);
        modal.FindComponents<MudTextField<string>>()[0].Find("input").Change("Changed title");
        await TypeCategory(modal.FindComponent<MudAutocomplete<string>>(), category);
        modal.Find("form").Submit();

        page.WaitForAssertion(() => Assert.Contains(category, page.Markup), Slow);
        Assert.Contains("Changed title", page.Markup);
        // The created item was the only one with its old category, so that text must be gone from
        // the page.
        Assert.DoesNotContain(item.Category, page.Markup);
        page.FindAll("button").First(button => button.TextContent.Contains("Create")).Click();
        MudAutocomplete<string> offered = dialogs.WaitForComponent<CreateItemModal>(Slow).FindComponent<MudAutocomplete<string>>().Instance;
        // SearchFunc is called directly with "new" while the category starts with "New", so this
        // also requires the search to match regardless of case.
        Assert.Contains(category, await offered.SearchFunc("new", CancellationToken.None));
    }

    [Fact]
    public async Task The_create_dialog_refuses_an_item_without_access_roles_or_file_with_messages()
    {
        await using BunitContext context = _factory.PageContext("admin");
        (IRenderedComponent<MudDialogProvider> dialogs, IRenderedComponent<View> page) = RenderPage(context);
        // The count is taken first, to show afterwards that the refused submit stored nothing.
        int listed = _factory.Services.GetRequiredService<StubStore>().DownloadItems.Count;

        page.FindAll("button").First(button => button.TextContent.Contains("Create")).Click();
        IRenderedComponent<CreateItemModal> modal = dialogs.WaitForComponent<CreateItemModal>(Slow);
        modal.FindComponents<MudTextField<string>>()[0].Find("input").Change("No roles");
        // The empty selection is sent through the select's callback inside the renderer's
        // dispatcher, as if the user had cleared every role.
        await modal.InvokeAsync(() => modal.FindComponent<MudSelect<DownloadItemAccessRole>>().Instance
            .SelectedValuesChanged.InvokeAsync(Array.Empty<DownloadItemAccessRole>()));
        // The select has no For expression; its change alone shows the message.
        modal.WaitForAssertion(() => Assert.Contains("Select at least one access role.", modal.Markup), Slow);
        // With no roles and no file chosen, the submit must show both messages and keep the dialog
        // open.
        modal.Find("form").Submit();

        modal.WaitForAssertion(() => Assert.Contains("Select at least one access role.", modal.Markup), Slow);
        Assert.Contains("Choose a file.", modal.Markup);
        Assert.Equal(listed, _factory.Services.GetRequiredService<StubStore>().DownloadItems.Count);
    }

    [Fact]
    public async Task The_backend_refuses_an_item_without_access_roles_or_file_with_messages()
    {
        // The command has no access roles and no content stream, so the backend's own validation
        // must give both messages.
        IResult<DownloadItemModel> result = await _factory.Send("admin", new CreateDownloadItemCommand
        {
            Title = "Refused", Category = "Any", Filename = "none.txt"
        });

        Assert.False(result.Succeeded);
        Assert.Contains("Select at least one access role.", result.Messages);
        Assert.Contains("Choose a file.", result.Messages);
    }

    /// <summary>
    /// The popover provider is rendered first so that select menus and autocomplete lists have a
    /// place to open; it is not returned because no test reads it.
    /// </summary>
    private static (IRenderedComponent<MudDialogProvider>, IRenderedComponent<View>) RenderPage(BunitContext context)
    {
        context.Render<MudPopoverProvider>();
        return (context.Render<MudDialogProvider>(), context.Render<View>());
    }

    /// <summary>Types a category no item has yet: finding no match, the search coerces it into the value.</summary>
    private static async Task TypeCategory(IRenderedComponent<MudAutocomplete<string>> autocomplete, string category)
    {
        // The input event starts the autocomplete's search, and the value settles on the typed
        // text only after it, hence the wait.
        await autocomplete.Find("input").InputAsync(new Microsoft.AspNetCore.Components.ChangeEventArgs { Value = category });
        autocomplete.WaitForAssertion(() => Assert.Equal(category, autocomplete.Instance.Value), Slow);
    }

    private async Task<DownloadItemModel> CreateAsync(string category)
    {
        // Creates an item with only the Club role and a four-byte file; OpenContentStream returns
        // a new MemoryStream on each call.
        IResult<DownloadItemModel> result = await _factory.Send("admin", new CreateDownloadItemCommand
        {
            Title = "Item", Description = "", Category = category, AccessRoles = new[] { DownloadItemAccessRole.Club },
            Filename = "item.txt", ContentType = "text/plain", OpenContentStream = () => new MemoryStream("item"u8.ToArray())
        });
        // The messages are joined into the failure text so that a refused create shows its
        // reasons.
        Assert.True(result.Succeeded, string.Join(" ", result.Messages));
        return result.Data;
    }
}
