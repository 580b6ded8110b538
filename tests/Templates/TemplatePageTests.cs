/*
 * Integration tests that render the template pages, components and MudBlazor dialogs with bUnit.
 * Data is created through the class fixture, which sends commands and queries as "admin" and
 * builds a BunitContext for that user. Each test first renders the popover and dialog providers.
 * It then drives inputs, submits forms and clicks, and asserts on markup, navigation, snackbars,
 * stored data and the values dialogs return. Many steps wait inside WaitForAssertion because loads
 * and saves finish asynchronously.
 */
using AngleSharp.Dom;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Commands;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Fields;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Predicates;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Rules;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Queries;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Client.Extensions;
using Welvevex.Matchreporting.Client.Models.Enums;
using Welvevex.Matchreporting.Client.Shared.Administration.Templates;
using Welvevex.Matchreporting.Tests.Helpers;
using TemplateDetails = Welvevex.Matchreporting.Client.Pages.Administration.Templates.Details;
using TemplateList = Welvevex.Matchreporting.Client.Pages.Administration.Templates.View;
using SnapshotDetails = Welvevex.Matchreporting.Client.Pages.Administration.Snapshots.Details;

namespace Welvevex.Matchreporting.Tests.Templates;

/// <summary>
/// xUnit creates one StandInFactory for the whole class and passes it to every test. Tests that
/// search by title add a random suffix, so rows made by other tests do not match.
/// </summary>
public class TemplatePageTests : IClassFixture<StandInFactory>
{
    private readonly StandInFactory _factory;

    public TemplatePageTests(StandInFactory factory) => _factory = factory;

    /// <summary>
    /// Dialogs and popovers are drawn inside these providers rather than inside the page. The
    /// dialog provider is returned so tests can find dialog markup in it.
    /// </summary>
    private static IRenderedComponent<MudDialogProvider> Providers(BunitContext context)
    {
        context.Render<MudPopoverProvider>();
        return context.Render<MudDialogProvider>();
    }

    [Fact]
    public async Task The_list_pages_searches_and_links_templates_and_their_snapshots()
    {
        // Six hex characters of a new Guid make the title unique within the fixture.
        string title = "Listed " + Guid.NewGuid().ToString("N")[..6];
        Guid id = await _factory.CreateAsync(TemplateSamples.Rich(title));
        // One snapshot is made first, so the row already links to version 1.
        await _factory.Send("admin", new MakeSnapshotCommand { TemplateId = id });
        await using BunitContext context = _factory.PageContext("admin");
        IRenderedComponent<MudDialogProvider> dialogs = Providers(context);

        IRenderedComponent<TemplateList> page = context.Render<TemplateList>();
        // The first input on the list page is the search box; Change fires its change event.
        page.Find("input").Change(title);

        // The retry keeps trying for up to 20 seconds while the search result loads.
        page.WaitForAssertion(() =>
        {
            Assert.Single(page.FindAll("tbody tr"));
            Assert.Contains(title, page.Find("tbody tr").TextContent);
        }, TimeSpan.FromSeconds(20));
        Assert.NotNull(page.Find($"a[href='/administration/templates/{id}']"));
        Assert.NotNull(page.Find($"a[href='/administration/templates/{id}/snapshot/1']"));

        // The row's snapshot button asks first, then makes the next version and reloads.
        page.Find(".make-snapshot").Click();
        // The click is retried until the confirmation dialog has rendered its Confirm button.
        dialogs.WaitForAssertion(() => dialogs.FindAll("button").First(b => b.TextContent.Contains("Confirm")).Click());
        // A link to version 2 appears only after the snapshot is made and the list reloads.
        page.WaitForAssertion(() => page.Find($"a[href='/administration/templates/{id}/snapshot/2']"), TimeSpan.FromSeconds(20));
    }

    [Fact]
    public async Task A_new_template_refuses_an_empty_title_then_saves_and_gets_its_id()
    {
        await using BunitContext context = _factory.PageContext("admin");
        Providers(context);
        // Guid.Empty as TemplateId opens the page for a new template.
        IRenderedComponent<TemplateDetails> page = context.Render<TemplateDetails>(p => p.Add(d => d.TemplateId, Guid.Empty));
        page.WaitForAssertion(() => page.Find("form#templateform"));

        page.Find("form#templateform").Submit();
        // The first submit, with no title, shows the required message.
        Assert.Contains("Title is required.", page.Markup);

        // The input at index 1 is the title field on this page.
        page.FindAll("input")[1].Change("Fresh template");
        page.Find("form#templateform").Submit();

        NavigationManager navigation = context.Services.GetRequiredService<NavigationManager>();
        // After the save the page navigates to a URL that ends in the new 36-character Guid.
        page.WaitForAssertion(() => Assert.Matches("administration/templates/[0-9a-f-]{36}$", navigation.Uri), TimeSpan.FromSeconds(20));
        // The last 36 characters of the URI are the new template's id.
        Guid id = Guid.Parse(navigation.Uri[^36..]);
        IResult<GetTemplateByIdResponse> stored = await _factory.Send("admin", new GetTemplateByIdQuery { TemplateId = id });
        Assert.Equal("Fresh template", stored.Data.Title);
        // The saved template has a single section, which is the default form.
        Assert.Single(stored.Data.Form.Sections);
    }

    [Fact]
    public async Task A_template_that_does_not_load_shows_its_message_and_keeps_the_placeholder()
    {
        await using BunitContext context = _factory.PageContext("admin");
        Providers(context);

        // A random Guid matches no stored template.
        IRenderedComponent<TemplateDetails> page = context.Render<TemplateDetails>(p => p.Add(d => d.TemplateId, Guid.NewGuid()));

        // The error appears as a snackbar, so it is found through ISnackbar.ShownSnackbars rather
        // than in the page markup.
        page.WaitForAssertion(() => Assert.Contains("The template does not exist.", context.Services.GetRequiredService<ISnackbar>().ShownSnackbars.Select(s => s.Message)), DialogSteps.Slow);
        Assert.Empty(page.FindAll("form#templateform"));
    }

    [Fact]
    public async Task A_stored_template_comes_back_whole_and_undo_restores_it()
    {
        CreateOrEditTemplateCommand sent = TemplateSamples.Rich("Whole");
        Guid id = await _factory.CreateAsync(sent);
        // The id is set on the sent command so that == below compares the ids as well.
        sent.TemplateId = id;
        IResult<GetTemplateByIdResponse> stored = await _factory.Send("admin", new GetTemplateByIdQuery { TemplateId = id });
        // A command is rebuilt from the query response so the whole form can be compared by value.
        CreateOrEditTemplateCommand reloaded = new() { TemplateId = stored.Data.TemplateId, Title = stored.Data.Title, Description = stored.Data.Description, Prefix = stored.Data.Prefix, Form = stored.Data.Form };

        Assert.True(reloaded == sent);
        var any = (AnyModel)reloaded.Form.Sections[0].Questions[0].InvisibilityRules[0].InvisibleWhen;
        // These checks show that value types survive storage and reload: DateTime, TimeSpan, a
        // mixed list of string and int, decimal and bool.
        Assert.IsType<DateTime>(((EqualsValueModel)((NotModel)any.Predicates[0]).Predicate).Value);
        Assert.IsType<TimeSpan>(((EqualsValueModel)any.Predicates[1]).Value);
        Assert.Equal(new List<object> { "a", 2 }, ((EqualsValueModel)any.Predicates[2]).Value);
        Assert.IsType<decimal>(((LesserThanValueModel)((AllModel)reloaded.Form.Sections[0].Questions[0].ValidationRules[0].ValidWhen).Predicates[2]).Value);
        Assert.IsType<bool>(((EqualsValueModel)reloaded.Form.Sections[1].Questions[0].ValidationRules[0].ValidWhen).Value);
        // Field subtypes and their order come back unchanged.
        Assert.Equal(new[] { typeof(CheckboxFieldModel), typeof(SelectFieldModel), typeof(RadioFieldModel), typeof(FileFieldModel) }, reloaded.Form.Sections[1].Questions[0].Fields.Select(f => f.GetType()));

        await using BunitContext context = _factory.PageContext("admin");
        Providers(context);
        IRenderedComponent<TemplateDetails> page = context.Render<TemplateDetails>(p => p.Add(d => d.TemplateId, id));
        page.WaitForAssertion(() => Assert.Contains("The crowd", page.Markup), TimeSpan.FromSeconds(20));
        // The undo button is found by a fragment of its inner markup. It is a local function so
        // that each call queries the current render.
        IElement undo() => page.FindAll("button").First(b => b.InnerHtml.Contains("M12.5 8c"));
        // Undo starts disabled because nothing has changed yet.
        Assert.True(undo().HasAttribute("disabled"));

        page.FindAll("input")[1].Change("Changed");
        Assert.False(undo().HasAttribute("disabled"));
        undo().Click();

        // Undo restores the title to its stored value "Whole" and disables itself again.
        Assert.Equal("Whole", page.FindAll("input")[1].GetAttribute("value"));
        Assert.True(undo().HasAttribute("disabled"));
    }

    [Fact]
    public async Task Snapshots_count_up_and_show_read_only_at_their_route()
    {
        Guid id = await _factory.CreateAsync(TemplateSamples.Rich("Snapped"));
        // MakeSnapshotCommand returns the new version number, so the two calls below give 1 and 2.
        IResult<int> first = await _factory.Send("admin", new MakeSnapshotCommand { TemplateId = id, Title = "First cut" });
        IResult<int> second = await _factory.Send("admin", new MakeSnapshotCommand { TemplateId = id, Title = "Second cut", Description = "Later" });
        await using BunitContext context = _factory.PageContext("admin");
        Providers(context);

        // The route parameters pick the second snapshot.
        IRenderedComponent<SnapshotDetails> page = context.Render<SnapshotDetails>(p => p.Add(d => d.TemplateId, id).Add(d => d.Version, 2));

        Assert.Equal((1, 2), (first.Data, second.Data));
        page.WaitForAssertion(() => Assert.Contains("The pitch", page.Markup), TimeSpan.FromSeconds(20));
        Assert.Contains("Second cut", page.FindAll("input").Select(i => i.GetAttribute("value")));
        // Every input on a snapshot page is either readonly or disabled.
        Assert.All(page.FindAll("input"), input => Assert.True(input.HasAttribute("readonly") || input.HasAttribute("disabled")));
        // None of the editing controls are rendered.
        Assert.Empty(page.FindAll(".add-section, .edit-question, .delete-section"));
    }

    [Fact]
    public async Task The_snapshot_dialog_refuses_an_empty_title_and_returns_its_model()
    {
        await using BunitContext context = _factory.PageContext("admin");
        IRenderedComponent<MudDialogProvider> dialogs = Providers(context);
        MakeSnapshotCommand model = new() { TemplateId = Guid.NewGuid() };
        // The task is assigned inside InvokeAsync because the dialog has to be opened on the
        // renderer's dispatcher.
        Task<MakeSnapshotCommand?> result = null!;
        await dialogs.InvokeAsync(() => { result = context.Services.GetRequiredService<IDialogService>().InvokeModal<MakeSnapshotModal, MakeSnapshotCommand>("Snapshot", new() { { "Model", model }, { "Message", "Taken from the stored template" } }); });

        dialogs.Find("form").Submit();
        // Submitting with no title keeps the dialog open and shows the message.
        Assert.Contains("Title is required.", dialogs.Markup);
        dialogs.FindAll("input")[0].Change("Season start");
        dialogs.Find("form").Submit();

        // The modal returns the very instance it was given, with its Title set.
        Assert.Same(model, await result);
        Assert.Equal("Season start", model.Title);
    }

    [Fact]
    public async Task The_form_view_adds_a_section_through_its_dialog_and_reports_the_change()
    {
        await using BunitContext context = _factory.PageContext("admin");
        IRenderedComponent<MudDialogProvider> dialogs = Providers(context);
        FormModel form = FormModel.CreateDefault();
        int changes = 0;
        // FormView edits the FormModel it was given, in place, and calls FormHasChanged after each
        // change.
        IRenderedComponent<FormView> view = context.Render<FormView>(p => p.Add(v => v.Model, form).Add(v => v.CanEdit, true).Add(v => v.FormHasChanged, () => changes++));

        view.Find(".add-section").Click();
        dialogs.WaitForAssertion(() => dialogs.Find("form"));
        // The section dialog's title is its input at index 1.
        dialogs.FindAll("input")[1].Change("Second half");
        dialogs.Find("form").Submit();

        view.WaitForAssertion(() => Assert.Equal(2, view.FindAll(".form-section").Count));
        Assert.Equal("Second half", form.Sections[1].Title);
        // Adding one section raises exactly one change notification.
        Assert.Equal(1, changes);
        IRenderedComponent<FormView> readOnly = context.Render<FormView>(p => p.Add(v => v.Model, form).Add(v => v.CanEdit, false));
        // With CanEdit false no buttons are rendered at all.
        Assert.Empty(readOnly.FindAll("button"));
    }

    [Fact]
    public async Task A_field_a_rule_names_cannot_be_deleted()
    {
        QuestionModel question = TemplateSamples.Rich("Rules").Form.Sections[0].Questions[0];
        await using BunitContext context = _factory.PageContext("admin");
        Providers(context);

        IRenderedComponent<QuestionView> view = context.Render<QuestionView>(p => p.Add(v => v.Model, question).Add(v => v.CanEdit, true));

        // Comment, Count, Length, Date and Kick-off: every one is named by a rule or a predicate.
        List<IElement> deletes = view.FindAll(".mud-drop-zone .mud-list-item button").ToList();
        // Each of the five fields in the sample question has a delete button, and every one is
        // disabled.
        Assert.Equal(5, deletes.Count);
        Assert.All(deletes, button => Assert.True(button.HasAttribute("disabled")));
        question.ValidationRules.Clear();
        question.InvisibilityRules.Clear();
        view = context.Render<QuestionView>(p => p.Add(v => v.Model, question).Add(v => v.CanEdit, true));
        // Once both rule lists are cleared and the question is rendered again, every delete button
        // is enabled.
        Assert.All(view.FindAll(".mud-drop-zone .mud-list-item button"), button => Assert.False(button.HasAttribute("disabled")));
    }

    [Fact]
    public async Task A_read_only_question_opens_no_editor_for_its_fields_and_rules()
    {
        QuestionModel question = TemplateSamples.Rich("Read only").Form.Sections[0].Questions[0];
        await using BunitContext context = _factory.PageContext("admin");
        IRenderedComponent<MudDialogProvider> dialogs = Providers(context);
        IRenderedComponent<QuestionView> view = context.Render<QuestionView>(p => p.Add(v => v.Model, question).Add(v => v.CanEdit, false));
        // Rule rows are the list items outside the drop zone; the drop zone holds the field rows.
        IElement[] ruleRows() => view.FindAll(".mud-list-item").Where(item => item.Closest(".mud-drop-zone") is null).ToArray();

        // One field row and both rule rows are clicked, and no dialog should open.
        view.Find(".mud-drop-zone .mud-list-item").Click();
        ruleRows()[0].Click();
        ruleRows()[1].Click();

        Assert.Equal(2, ruleRows().Length);
        Assert.Empty(dialogs.FindAll(".mud-dialog"));
    }

    [Fact]
    public async Task Editing_one_of_two_equal_list_values_changes_that_entry()
    {
        // Two equal values, so an edit located by value rather than by position would change the
        // first 5.
        List<object> values = new() { 5, 5 };
        object? reported = null;
        await using BunitContext context = _factory.PageContext("admin");
        IRenderedComponent<ValueTypeView> view = context.Render<ValueTypeView>(p => p
            .Add(v => v.Type, ObjectValueType.List).Add(v => v.InnerType, ObjectValueType.Integer).Add(v => v.CanEdit, true)
            .Add(v => v.Model, values).Add(v => v.ModelChanged, value => reported = value));

        // The second input is changed to 7.
        view.FindAll("input")[1].Change("7");

        Assert.Equal(new List<object> { 5, 7 }, values);
        // ModelChanged reports the same list instance, edited in place.
        Assert.Same(values, reported);
    }

    [Fact]
    public async Task The_field_and_rule_dialogs_disable_confirm_as_soon_as_an_edit_breaks_a_rule()
    {
        TextFieldModel field = new() { FieldId = Guid.NewGuid(), Label = "Comment", Rows = 1 };
        QuestionModel question = new() { QuestionId = Guid.NewGuid(), Text = "The pitch", Fields = { field } };
        ValidationRuleModel rule = new() { ErrorMessage = "Say more", InvalidFields = { field.FieldId }, ValidWhen = new TrueModel() };
        await using BunitContext context = _factory.PageContext("admin");
        IRenderedComponent<MudDialogProvider> dialogs = Providers(context);
        IDialogService dialogService = context.Services.GetRequiredService<IDialogService>();
        // Last picks the Confirm button of the newest dialog, in case a dialog that has just been
        // closed is still in the markup.
        IElement confirm() => dialogs.FindAll("button").Last(b => b.TextContent.Contains("Confirm"));

        // The mask is the field dialog's fourth input, after the id, the label and the placeholder.
        await dialogs.InvokeAsync(() => dialogService.ShowAsync<EditFieldModal>("Edit field", new DialogParameters { { "Model", field } }));
        dialogs.WaitForAssertion(() => Assert.False(confirm().HasAttribute("disabled")));
        // "(" is the mask the TextFieldModelValidator refuses, so Confirm turns off at once.
        dialogs.FindAll("input")[3].Change("(");
        dialogs.WaitForAssertion(() => Assert.True(confirm().HasAttribute("disabled")));
        // The field dialog is cancelled before the rule dialog is opened.
        dialogs.Click("Cancel");

        await dialogs.InvokeAsync(() => dialogService.ShowAsync<EditValidationRuleModal>("Edit rule", new DialogParameters { { "Model", rule }, { "Question", question } }));
        dialogs.WaitForAssertion(() => Assert.False(confirm().HasAttribute("disabled")));
        // Clearing the rule dialog's first input breaks a rule, and Confirm is disabled.
        dialogs.Find("input").Change("");
        dialogs.WaitForAssertion(() => Assert.True(confirm().HasAttribute("disabled")));
    }

    [Fact]
    public async Task The_pickers_list_templates_with_snapshots_and_their_versions()
    {
        string title = "Picked " + Guid.NewGuid().ToString("N")[..6];
        Guid id = await _factory.CreateAsync(TemplateSamples.Rich(title));
        // The second template has no snapshot, so the picker should not list it even though its
        // title matches the search.
        await _factory.CreateAsync(TemplateSamples.Rich(title + " unsnapped"));
        await _factory.Send("admin", new MakeSnapshotCommand { TemplateId = id, Title = "v1" });
        await _factory.Send("admin", new MakeSnapshotCommand { TemplateId = id, Title = "v2" });
        await using BunitContext context = _factory.PageContext("admin");
        IRenderedComponent<MudDialogProvider> dialogs = Providers(context);
        IDialogService dialogService = context.Services.GetRequiredService<IDialogService>();

        Task<SnapshotResponseItem?> picked = null!;
        await dialogs.InvokeAsync(() => { picked = dialogService.InvokeSnapshotPicker(); });
        dialogs.WaitForAssertion(() => dialogs.Find("input"));
        // Input rather than Change is used, because the picker's search reacts to the input event.
        dialogs.Find("input").Input(title);
        dialogs.WaitForAssertion(() => Assert.Single(dialogs.FindAll("tbody tr")), TimeSpan.FromSeconds(20));
        dialogs.Find("tbody tr").Click();
        // Clicking the template row loads its versions; the wait runs until v2 is listed.
        dialogs.WaitForAssertion(() => Assert.Contains(dialogs.FindAll("td"), td => td.TextContent.Trim() == "v2"), TimeSpan.FromSeconds(20));
        // The v1 row is selected through the parent row of its cell.
        dialogs.FindAll("td").First(td => td.TextContent.Trim() == "v1").ParentElement!.Click();
        dialogs.FindAll("button").First(b => b.TextContent.Contains("Select")).Click();
        SnapshotResponseItem? snapshot = await picked;

        Task<SnapshotResponseItem?> version = null!;
        // The version picker is opened for a single template, with null as the second argument.
        await dialogs.InvokeAsync(() => { version = dialogService.InvokeSnapshotVersionPicker(id, null); });
        // Versions are listed newest first: 2 and then 1.
        dialogs.WaitForAssertion(() => Assert.Equal(new[] { "2", "1" }, dialogs.FindAll("tbody tr td:first-child").Select(td => td.TextContent.Trim())), TimeSpan.FromSeconds(20));
        // The first row is therefore version 2.
        dialogs.FindAll("tbody tr")[0].Click();
        dialogs.FindAll("button").First(b => b.TextContent.Contains("Select")).Click();

        Assert.Equal((id, 1, "v1"), (snapshot!.TemplateId, snapshot.Version, snapshot.Title));
        Assert.Equal(2, (await version)!.Version);
    }

    [Fact]
    public async Task The_mime_type_dialog_enables_confirm_as_soon_as_a_type_is_typed()
    {
        await using BunitContext context = _factory.PageContext("admin");
        IRenderedComponent<MudDialogProvider> dialogs = Providers(context);
        Task<string?> result = null!;
        // The modal returns a string, the MIME type, and gets no parameters.
        await dialogs.InvokeAsync(() => { result = context.Services.GetRequiredService<IDialogService>().InvokeModal<AddMimeTypeModal, string>("Add MimeType", new()); });

        dialogs.WaitForAssertion(() => dialogs.Find("input"));
        // Input fires as the text is typed, so Confirm can turn on without the field losing focus.
        dialogs.Find("input").Input("image/*");

        dialogs.WaitForAssertion(() => Assert.False(dialogs.FindAll("button").Last(b => b.TextContent.Contains("Confirm")).HasAttribute("disabled")));
        dialogs.Click("Confirm");
        Assert.Equal("image/*", await result);
    }

    [Fact]
    public async Task A_saved_predicate_opens_with_its_value_type_and_value()
    {
        // The template is stored and then read back, so the predicate opened below is the one the
        // server returned.
        Guid id = await _factory.CreateAsync(TemplateSamples.Goals("Predicate"));
        IResult<GetTemplateByIdResponse> stored = await _factory.Send("admin", new GetTemplateByIdQuery { TemplateId = id });
        QuestionModel question = stored.Data.Form.Sections[0].Questions[0];
        await using BunitContext context = _factory.PageContext("admin");
        IRenderedComponent<MudDialogProvider> dialogs = Providers(context);

        await dialogs.InvokeAsync(() => context.Services.GetRequiredService<IDialogService>().ShowAsync<EditPredicateModal>("Edit predicate", new DialogParameters { { "Model", question.ValidationRules[0].ValidWhen }, { "Question", question } }));

        // The dialog shows the predicate's value type as Number(int).
        dialogs.WaitForAssertion(() => Assert.Contains("Number(int)", dialogs.Markup), DialogSteps.Slow);
        // The stored value 15 appears in one of the inputs.
        Assert.Contains("15", dialogs.FindAll("input").Select(input => input.GetAttribute("value")));
    }

    [Fact]
    public async Task The_preview_shows_the_message_of_a_broken_rule()
    {
        Guid id = await _factory.CreateAsync(TemplateSamples.Goals("Preview"));
        await using BunitContext context = _factory.PageContext("admin");
        Providers(context);
        IRenderedComponent<TemplateDetails> page = context.Render<TemplateDetails>(p => p.Add(d => d.TemplateId, id));
        page.WaitForAssertion(() => page.Find(".form-question input"), DialogSteps.Slow);

        // The preview's first question input gets 20, which breaks the sample's rule.
        page.Find(".form-question input").Change("20");

        // The question's save button is disabled while a rule is broken.
        page.WaitForAssertion(() => Assert.True(page.Find(".form-question button[aria-label=save]").HasAttribute("disabled")));
        // The rule's error message is shown inside that question.
        page.WaitForAssertion(() => Assert.Contains("Goals must be below 15", page.Find(".form-question").TextContent));
    }
}
