/*
 * Shows one automation, picked by the guid route value, and lets the user edit it on the same
 * page; the whole page is a hand-written render tree built with MudBlazor components. On first
 * initialization the page fetches the automation through MediatR into _model. While _model is
 * null, the page renders only the header toolbar and a loading placeholder. Edits to the
 * description, options, tournaments, data shares and access entries each start from a dialog or a
 * row button and send a MediatR command. On success they patch _model in place rather than
 * reloading it, so the re-render that follows the click shows the change. The list of tournaments
 * that can be assigned is fetched the first time the user adds one and kept for later adds;
 * deleting the automation leaves through the page history.
 */
using MudBlazor;
using MediatR;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Welvevex.Matchreporting.Application.Features.Administration.Automations.Commands;
using Welvevex.Matchreporting.Application.Features.Administration.Automations.Models;
using Welvevex.Matchreporting.Application.Features.Administration.Automations.Queries;
using Welvevex.Matchreporting.Client.Extensions;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Client.Shared.Administration.Automations;
using Welvevex.Matchreporting.Client.Shared.Common;

namespace Welvevex.Matchreporting.Client.Pages.Administration.Automations;

/// <summary>
/// The guid constraint means only URLs whose last segment parses as a Guid reach this page, and the
/// parsed value is bound to AutomationId.
/// </summary>
[Route("/administration/automations/{automationId:guid}")]
public class Details : ComponentBase
{
    /// <summary>
    /// The loaded automation, and the only data source for the body of the page. Null means not
    /// loaded yet, or the load failed, and it switches the render to the placeholder. Handlers
    /// dereference it with ! because the buttons that reach them are only rendered once it is set.
    /// After a successful command, its fields and lists are changed in place.
    /// </summary>
    private GetAutomationByIdResponse? _model;
    /// <summary>
    /// Cache of tournaments that can be assigned. It stays null until the first add-tournament
    /// click loads it, and nothing refreshes it afterwards. Later adds filter this same list
    /// against the current _model.Tournaments, so what the dialog offers tracks local adds and
    /// removes.
    /// </summary>
    private IEnumerable<TournamentResponseItem>? _tournamentLookups;

    /// <summary>
    /// Taken from the route. Each command the page builds sets its AutomationId from this value, as
    /// does the initial query. The tournament lookup query is the one call that does not use it.
    /// </summary>
    [Parameter]
    public Guid AutomationId { get; set; }

    [Inject]
    private IStringLocalizer<Details> _localizer { get; set; } = default!;

    [Inject]
    private PageHistoryManager _pageHistory { get; set; } = default!;

    [Inject]
    private IJSRuntime _jsRuntime { get; set; } = default!;

    [Inject]
    private ILocalStorageService _localStorage { get; set; } = default!;

    [Inject]
    private ClientPreferenceManager _clientPreferenceManager { get; set; } = default!;

    [Inject]
    private HttpClient _httpClient { get; set; } = default!;

    [Inject]
    private IDialogService _dialogService { get; set; } = default!;

    [Inject]
    private ISnackbar _snackBar { get; set; } = default!;

    [Inject]
    private IAuthorizationService _authorizationService { get; set; } = default!;

    [Inject]
    private NavigationManager _navigationManager { get; set; } = default!;

    [Inject]
    private IFileStorageManager _fileManager { get; set; } = default!;

    [Inject]
    private IMediator _mediator { get; set; } = default!;

    /// <summary>
    /// Runs once per component instance. Blazor renders once while the awaited load is still
    /// pending, which shows the placeholder, and again when it completes with _model set. If only
    /// AutomationId changes on the same instance, this method does not run again.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadAutomationAsync();
    }

    private async Task LoadAutomationAsync()
    {
        // If the query does not succeed, _model stays null and the page keeps showing the loading
        // placeholder. This code shows no error message.
        var response = await _mediator.Send(new GetAutomationByIdQuery { AutomationId = AutomationId });

        if (response.Succeeded) _model = response.Data;
    }

    private async Task LoadTournamentLookupAsync()
    {
        // On failure the cache stays null. InvokeAddTournamentModal reads that as "stop for this
        // click", so the next click tries the load again.
        var response = await _mediator.Send(new GetTournamentsLookupQuery());

        if (response.Succeeded) _tournamentLookups = response.Data;
    }

    /// <summary>
    /// Returns the item the server sends back for the new assignment, or null when the command
    /// fails. The caller adds only a non-null result to _model, so the table shows the server's
    /// item and not the lookup entry picked in the dialog.
    /// </summary>
    private async Task<TournamentResponseItem?> AddTournamentAsync(string tournamentId)
    {
        var response = await _mediator.Send(new AddTournamentCommand { AutomationId = AutomationId, TournamentId = tournamentId });

        if (response.Succeeded)
        {
            return response.Data;
        }

        return null;
    }

    /// <summary>
    /// Wired to the delete icon in each tournament row. The row is removed locally only after the
    /// server confirms the removal, and the returned bool reports whether that happened.
    /// </summary>
    private async Task<bool> OnRemoveTournamentClicked(string tournamentId)
    {
        var response = await _mediator.Send(new RemoveTournamentCommand { AutomationId = AutomationId, TournamentId = tournamentId });

        if (response.Succeeded)
        {
            // The id comes from a row rendered from this same list, so a match is expected. First
            // throws InvalidOperationException if no item has that id.
            _model!.Tournaments.Remove(_model.Tournaments.First(p => p.TournamentId == tournamentId));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only opens the execute dialog. The page does not reload or change _model after the dialog
    /// closes.
    /// </summary>
    public async Task OnExecuteAutomationClicked()
    {
        await InvokeExecuteModal();
    }

    public async Task OnDeleteClicked()
    {
        // The delete command is sent only when the confirmation call returns true. Declining or
        // closing the confirmation sends nothing.
        if (await _dialogService.InvokeConfirmationModal(_localizer["Confirm delete"], _localizer["This automation will be deleted. Will you Proceed?"]))
        {
            var response = await _mediator.Send(new DeleteAutomationCommand { AutomationId = AutomationId });

            if (response.Succeeded)
            {
                // After a successful delete there is no automation left to show, so the page
                // navigates back instead of re-rendering. On failure it stays where it is, and
                // this code shows no message.
                _pageHistory.NavigateBack();
            }
        }
    }

    public async Task InvokeExecuteModal()
    {
        var parameters = new DialogParameters();
        // The dialog receives a command that holds only AutomationId. This method awaits the
        // dialog's result but never inspects it.
        parameters.Add("Model", new ExecuteAutomationCommand{ AutomationId = AutomationId });

        // With BackdropClick set to false, a click outside the dialog does not close it. The dialog
        // ends only through the close button or its own actions. The same options are used for
        // every dialog on this page.
        var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true, BackdropClick = false };
        // The dialog title goes through the localizer like every other visible string on the page.
        var dialog = _dialogService.Show<ExecuteAutomationModal>(_localizer["Execute automation update"], parameters, options);
        // Awaiting the result keeps the click handler running until the dialog closes. The page's
        // EventCallback re-renders once more when the handler completes.
        await dialog.Result;
    }

    public async Task InvokeAddTournamentModal()
    {
        // Lazy load: the first click fetches the lookup list, and later clicks reuse the cached
        // list.
        if (_tournamentLookups == null)
        {
            await LoadTournamentLookupAsync();
        }

        // A second null check covers a failed load. In that case the click ends with no dialog and
        // no message.
        if (_tournamentLookups == null)
        {
            return;
        }

        // Offers only tournaments not already assigned. Contains uses TournamentResponseItem's
        // equality, so a lookup is dropped only when it compares equal to an item in
        // _model.Tournaments. Example: with lookups A, B and C and only A assigned, the dialog
        // lists B and C. ToArray evaluates the filter once, so the Any check and the dialog see
        // the same snapshot.
        var filteredLookups = _tournamentLookups!.Where(p => !_model!.Tournaments.Contains(p)).ToArray();

        // When every lookup is already assigned, a snackbar message is shown instead of an empty
        // dialog.
        if (!filteredLookups.Any())
        {
            _snackBar.Add(_localizer["There are no unassigned tournaments left to be added."]);
            return;
        }

        var parameters = new DialogParameters();
        parameters.Add("Tournaments", filteredLookups);

        // Same dialog options as the rest of the page: large, full width, with a close button, and
        // not closable from the backdrop.
        var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true, BackdropClick = false };
        var dialog = _dialogService.Show<AddTournamentModal>(_localizer["Select a tournament"], parameters, options);
        // The dialog receives the filtered array under the "Tournaments" parameter and returns the
        // chosen item as its data.
        var result = await dialog.Result;

        // Confirming without a selection gives Ok with no data, which is treated as a cancel.
        if (!result.Canceled && result.Data is TournamentResponseItem selectedTournament)
        {
            // Only the selected tournament's id is sent. The server decides what the assignment
            // looks like.
            var createdTournament = await AddTournamentAsync(selectedTournament.TournamentId);

            if (createdTournament is not null)
            {
                // Appending to the list the tournament table uses as Items makes the new row
                // appear on the re-render that follows this handler.
                _model!.Tournaments.Add(createdTournament);
            }
        }
    }

    public async Task InvokeChangeDescriptionModal()
    {
        var parameters = new DialogParameters();
        // Prefills the dialog with the current name and description, so an edit starts from the
        // values shown on the page.
        parameters.Add("Model", new ChangeDescriptionCommand { AutomationId = AutomationId, Name = _model!.Name, Description = _model!.Description });

        var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true, BackdropClick = false };
        var dialog = _dialogService.Show<ChangeDescriptionModal>(_localizer["Change description"], parameters, options);
        // A canceled or backdrop-free close through the close button yields Canceled, and nothing
        // is sent.
        var result = await dialog.Result;

        if (!result.Canceled)
        {
            // A result that is not canceled is expected to carry the edited command. The cast
            // throws if Data holds any other type.
            var command = (ChangeDescriptionCommand)result.Data!;
            // The command that comes back from the dialog is sent as is, so its AutomationId is
            // whatever the dialog kept from the prefilled one.
            var response = await _mediator.Send(command);

            if (response.Succeeded)
            {
                // On success the local model takes its values from the command that was sent, so
                // the Name and Description fields update without a reload.
                _model!.Name = command.Name;
                _model!.Description = command.Description;
            }
        }
    }

    public async Task InvokeUpdateOptionsModal()
    {
        var parameters = new DialogParameters();
        // The options command starts from the current value of each option the page shows, so the
        // dialog opens on the saved settings.
        parameters.Add("Model", new UpdateAutomationOptionsCommand
        {
            AutomationId = AutomationId,
            TemplateId = _model!.TemplateId,
            Version = _model!.Version,
            SyncDueDateFromMatchWithOffset = _model!.SyncDueDateFromMatchWithOffset,
            FixedDueDateUTC = _model!.FixedDueDateUTC,
            AutoSubmit = _model!.AutoSubmit,
            PublishDaysBeforeDueDate = _model!.PublishDaysBeforeDueDate,
        });
        // The snapshot title is passed apart from the command. It comes back paired with it in the
        // dialog's result.
        parameters.Add("SnapshotTitle", _model!.SnapshotTitle);

        var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true, BackdropClick = false };
        var dialog = _dialogService.Show<UpdateOptionsModal>(_localizer["Update options"], parameters, options);
        // The result's data is an UpdateOptionsModal.UpdateOptionsModalResult rather than a bare
        // command.
        var result = await dialog.Result;

        if (!result.Canceled)
        {
            // The cast throws if a result that is not canceled carries any other type.
            var updateResult = (UpdateOptionsModal.UpdateOptionsModalResult)result.Data!;
            var command = updateResult.Command;
            var title = updateResult.SnapshotTitle;

            // Only the command goes to the server. The returned title is used just for the local
            // display once the command succeeds.
            var response = await _mediator.Send(command);

            if (response.Succeeded)
            {
                // Every option that was sent is copied back into _model, so the next render
                // reflects the update. The due-date rows below render only when their value is
                // set. Example: if FixedDueDateUTC comes back null, its row is dropped from the
                // next render.
                _model!.TemplateId = command!.TemplateId!;
                _model!.Version = command.Version!;
                _model!.SyncDueDateFromMatchWithOffset = command!.SyncDueDateFromMatchWithOffset;
                _model!.FixedDueDateUTC = command!.FixedDueDateUTC;
                _model!.PublishDaysBeforeDueDate = command!.PublishDaysBeforeDueDate;
                _model!.AutoSubmit = command!.AutoSubmit;
                _model!.SnapshotTitle = title;
            }
        }
    }

    public async Task InvokeAddDataShareModal()
    {
        // Uses the InvokeModal extension instead of Show. The dialog gets a command holding only
        // AutomationId, plus the automation's snapshot form under "Form". A null return means
        // there is nothing to send.
        var command = await _dialogService.InvokeModal<AddDataShareModal, AddDataShareCommand>(_localizer["Add data share"], parameters: new DialogParameters
        {
            { "Model", new AddDataShareCommand { AutomationId = AutomationId } },
            { "Form", _model!.SnapshotForm }
        });

        // Nothing is sent and nothing changes when the dialog yields no command.
        if (command is not null)
        {
            var createResult = await _mediator.Send(command);
            // The data share list grows only when PublishResult returns true. The item stored is
            // the one the server returned, not the command.
            if (_snackBar.PublishResult(createResult))
            {
                _model!.DataShares.Add(createResult.Data);
            }
        }
    }

    public async Task OnRemoveDataShareClicked(DataShareResponseItem responseItem)
    {
        // The share is identified by the target question together with its full source: template,
        // version and question. All of these are copied from the clicked row.
        var removeResult = await _mediator.Send(new RemoveDataShareCommand {
            AutomationId = AutomationId,
            QuestionId = responseItem.QuestionId,
            SourceTemplateId = responseItem.SourceTemplateId,
            SourceVersion = responseItem.SourceVersion,
            SourceQuestionId = responseItem.SourceQuestionId,
        });

        // On a result for which PublishResult returns false, the row stays in the table.
        if (_snackBar.PublishResult(removeResult))
        {
            // Removes the same object the row was rendered from, taken from the list the data
            // share table uses.
            _model!.DataShares.Remove(responseItem);
        }
    }

    public async Task InvokeAddPersonalAccessModal()
    {
        var parameters = new DialogParameters();
        // The dialog starts from a command holding only AutomationId and returns the filled-in
        // command as its data.
        parameters.Add("Model", new GiveAccessToPersonCommand { AutomationId = AutomationId });

        var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true, BackdropClick = false };
        var dialog = _dialogService.Show<AddPersonalAccessModal>(_localizer["Add access"], parameters, options);
        // BackdropClick false means only the dialog's own actions or its close button end the
        // await.
        var result = await dialog.Result;

        if (!result.Canceled)
        {
            // The cast throws if a result that is not canceled carries anything other than this
            // command type.
            var command = (GiveAccessToPersonCommand)result.Data!;
            var createResult = await _mediator.Send(command);

            if (_snackBar.PublishResult(createResult))
            {
                // Personal and role grants share AccessList, so both kinds appear in the one
                // access table.
                _model!.AccessList.Add(createResult.Data);
            }
        }
    }

    public async Task InvokeAddRoleAccessModal()
    {
        var parameters = new DialogParameters();
        // Same flow as personal access, with a role command and the role dialog.
        parameters.Add("Model", new GiveAccessToRoleCommand { AutomationId = AutomationId });

        var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true, BackdropClick = false };
        var dialog = _dialogService.Show<AddRoleAccessModal>(_localizer["Add access"], parameters, options);
        var result = await dialog.Result;

        if (!result.Canceled)
        {
            var command = (GiveAccessToRoleCommand)result.Data!;
            // Sent as returned by the dialog. The local list changes only when PublishResult
            // returns true.
            var createResult = await _mediator.Send(command);

            if (_snackBar.PublishResult(createResult))
            {
                _model!.AccessList.Add(createResult.Data);
            }
        }
    }

    public async Task OnRemoveAccessClicked(AccessResponseItem responseItem)
    {
        // A row with a PersonId is revoked as personal access even if it also has a Role. Only
        // rows without a PersonId go by Role, and a row with neither sends nothing. Example: a row
        // with PersonId 42 and a Role set sends RevokeAccessFromPersonCommand for person 42.
        if (responseItem.PersonId.HasValue)
        {
            var removeResult = await _mediator.Send(new RevokeAccessFromPersonCommand
            {
                AutomationId = AutomationId,
                PersonId = responseItem.PersonId.Value,
                Access = responseItem.Access,
            });

            // The row is removed locally only when PublishResult returns true for the revoke.
            if (_snackBar.PublishResult(removeResult))
            {
                _model!.AccessList.Remove(responseItem);
            }

        }
        else if (responseItem.Role.HasValue)
        {
            // The role branch carries the row's Access value alongside the role, just as the
            // person branch does.
            var removeResult = await _mediator.Send(new RevokeAccessFromRoleCommand
            {
                AutomationId = AutomationId,
                Role = responseItem.Role.Value,
                Access = responseItem.Access,
            });

            if (_snackBar.PublishResult(removeResult))
            {
                _model!.AccessList.Remove(responseItem);
            }
        }
    }

    /// <summary>
    /// Builds the markup by hand. The integer in each Open or Add call is a sequence number that
    /// Blazor's diff uses to match frames between renders. These numbers are literals that increase
    /// in source order and are kept unique across the whole method. A new element needs its own
    /// fresh literal, never a number computed at runtime.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The toolbar renders in both states. Its action buttons are added only once _model
        // exists, through the early return inside its content.
        builder.OpenComponent<PageToolbar>(0);
        builder.AddAttribute(1, "Title", (string)_localizer["Automation"]);
        builder.AddAttribute(2, "Description", (string)_localizer["Details"]);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(toolbar =>
        {
            if (_model is null) return;

            toolbar.OpenComponent<MudTooltip>(4);
            toolbar.AddAttribute(5, "Text", (string)_localizer["Run"]);
            toolbar.AddAttribute(6, "ChildContent", (RenderFragment)(tooltip =>
            {
                tooltip.OpenComponent<MudIconButton>(7);
                tooltip.AddAttribute(8, "Icon", Icons.Material.Filled.PlayArrow);
                tooltip.AddAttribute(9, "Color", Color.Success);
                // An EventCallback created with this page as the receiver re-renders the page
                // after its handler completes. That re-render is what makes in-place changes to
                // _model visible.
                tooltip.AddAttribute(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnExecuteAutomationClicked));
                tooltip.CloseComponent();
            }));
            toolbar.CloseComponent();

            toolbar.OpenComponent<MudTooltip>(12);
            toolbar.AddAttribute(13, "Text", (string)_localizer["Delete"]);
            toolbar.AddAttribute(14, "ChildContent", (RenderFragment)(tooltip =>
            {
                tooltip.OpenComponent<MudIconButton>(15);
                tooltip.AddAttribute(16, "Icon", Icons.Material.Filled.Delete);
                tooltip.AddAttribute(17, "Color", Color.Error);
                // Deleting goes through a confirmation inside OnDeleteClicked, so a single click
                // on this icon removes nothing by itself.
                tooltip.AddAttribute(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDeleteClicked));
                tooltip.CloseComponent();
            }));
            toolbar.CloseComponent();
        }));
        builder.CloseComponent();

        // While loading, or after a failed load, a ten-row skeleton replaces the body and the
        // method stops. This way no code below runs against a null _model.
        if (_model is null)
        {
            builder.OpenComponent<LoadingForm>(19);
            builder.AddAttribute(20, "Rows", 10);
            builder.CloseComponent();
            return;
        }

        // Each section of the body is a MudItem in one MudGrid. An xs value of 12 takes a full
        // row.
        builder.OpenComponent<MudGrid>(21);
        builder.AddAttribute(22, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(23);
            grid.AddAttribute(24, "xs", 12);
            grid.AddAttribute(25, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudField>(26);
                item.AddAttribute(27, "Label", (string)_localizer["AutomationId"]);
                // Shows the route value, not a field of _model.
                item.AddAttribute(28, "ChildContent", (RenderFragment)(field => field.AddContent(29, AutomationId.ToString())));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(31);
            grid.AddAttribute(32, "xs", 12);
            grid.AddAttribute(33, "ChildContent", (RenderFragment)(item =>
            {
                // Section headers use a nested grid with SpaceBetween, which puts the caption at
                // one end and its action button at the other.
                item.OpenComponent<MudGrid>(34);
                item.AddAttribute(35, "Justify", Justify.SpaceBetween);
                item.AddAttribute(36, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudItem>(37);
                    header.AddAttribute(38, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenComponent<MudText>(39);
                        cell.AddAttribute(40, "Typo", Typo.subtitle2);
                        cell.AddAttribute(41, "ChildContent", (RenderFragment)(text => text.AddContent(42, (string)_localizer["Text"])));
                        cell.CloseComponent();
                    }));
                    header.CloseComponent();

                    header.OpenComponent<MudItem>(44);
                    header.AddAttribute(45, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenComponent<MudButton>(46);
                        cell.AddAttribute(47, "Size", Size.Small);
                        cell.AddAttribute(48, "Variant", Variant.Filled);
                        cell.AddAttribute(49, "Color", Color.Primary);
                        // Opens the description dialog. The Name and Description fields below
                        // change only after the command succeeds.
                        cell.AddAttribute(50, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, InvokeChangeDescriptionModal));
                        cell.AddAttribute(51, "ChildContent", (RenderFragment)(button => button.AddContent(52, (string)_localizer["Change description"])));
                        cell.CloseComponent();
                    }));
                    header.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(54);
            grid.AddAttribute(55, "xs", 12);
            grid.AddAttribute(56, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudField>(57);
                item.AddAttribute(58, "Label", (string)_localizer["Name"]);
                item.AddAttribute(59, "ChildContent", (RenderFragment)(field => field.AddContent(60, _model!.Name)));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(62);
            grid.AddAttribute(63, "xs", 12);
            grid.AddAttribute(64, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudField>(65);
                item.AddAttribute(66, "Label", (string)_localizer["Description"]);
                item.AddAttribute(67, "ChildContent", (RenderFragment)(field => field.AddContent(68, _model!.Description)));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(70);
            grid.AddAttribute(71, "xs", 12);
            grid.AddAttribute(72, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudGrid>(73);
                item.AddAttribute(74, "Justify", Justify.SpaceBetween);
                item.AddAttribute(75, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudItem>(76);
                    header.AddAttribute(77, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenComponent<MudText>(78);
                        cell.AddAttribute(79, "Typo", Typo.subtitle2);
                        cell.AddAttribute(80, "ChildContent", (RenderFragment)(text => text.AddContent(81, (string)_localizer["Additional options"])));
                        cell.CloseComponent();
                    }));
                    header.CloseComponent();

                    header.OpenComponent<MudItem>(83);
                    header.AddAttribute(84, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenComponent<MudButton>(85);
                        cell.AddAttribute(86, "Size", Size.Small);
                        cell.AddAttribute(87, "Variant", Variant.Filled);
                        cell.AddAttribute(88, "Color", Color.Primary);
                        // Opens the options dialog. This one button drives the snapshot, version,
                        // due-date and AutoSubmit fields that follow.
                        cell.AddAttribute(89, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, InvokeUpdateOptionsModal));
                        cell.AddAttribute(90, "ChildContent", (RenderFragment)(button => button.AddContent(91, (string)_localizer["Update options"])));
                        cell.CloseComponent();
                    }));
                    header.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(93);
            // Widths 10 and 2 share one 12-column row: the snapshot title next to its version.
            grid.AddAttribute(94, "xs", 10);
            grid.AddAttribute(95, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudField>(96);
                item.AddAttribute(97, "Label", (string)_localizer["SnapshotTitle"]);
                item.AddAttribute(98, "ChildContent", (RenderFragment)(field => field.AddContent(99, _model!.SnapshotTitle)));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(101);
            grid.AddAttribute(102, "xs", 2);
            grid.AddAttribute(103, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudField>(104);
                item.AddAttribute(105, "Label", (string)_localizer["SnapshotVersion"]);
                item.AddAttribute(106, "ChildContent", (RenderFragment)(field => field.AddContent(107, _model!.Version)));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(109);
            grid.AddAttribute(110, "xs", 12);
            grid.AddAttribute(111, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudField>(112);
                item.AddAttribute(113, "Label", (string)_localizer["PublishDaysBeforeDueDate"]);
                item.AddAttribute(114, "ChildContent", (RenderFragment)(field => field.AddContent(115, _model!.PublishDaysBeforeDueDate)));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            // The due-date rows render only when their value is set. Each branch has its own
            // sequence range, so the diff handles a row appearing or vanishing after an options
            // update.
            if (_model!.FixedDueDateUTC.HasValue)
            {
                grid.OpenComponent<MudItem>(116);
                grid.AddAttribute(117, "xs", 12);
                grid.AddAttribute(118, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudField>(119);
                    item.AddAttribute(120, "Label", (string)_localizer["FixedDueDateUTC"]);
                    // The stored UTC value is shown converted to the runtime's local time zone.
                    item.AddAttribute(121, "ChildContent", (RenderFragment)(field => field.AddContent(122, _model!.FixedDueDateUTC?.ToLocalTime())));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }

            if (_model!.SyncDueDateFromMatchWithOffset.HasValue)
            {
                grid.OpenComponent<MudItem>(123);
                grid.AddAttribute(124, "xs", 12);
                grid.AddAttribute(125, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudField>(126);
                    item.AddAttribute(127, "Label", (string)_localizer["SyncDueDateFromMatchWithOffset"]);
                    item.AddAttribute(128, "ChildContent", (RenderFragment)(field => field.AddContent(129, _model!.SyncDueDateFromMatchWithOffset?.ToString())));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }

            grid.OpenComponent<MudItem>(130);
            grid.AddAttribute(131, "xs", 12);
            grid.AddAttribute(132, "ChildContent", (RenderFragment)(item =>
            {
                // The switch only displays AutoSubmit. ReadOnly keeps clicks from toggling it, and
                // the value changes through the options dialog.
                item.OpenComponent<MudSwitch<bool>>(133);
                item.AddAttribute(134, "Color", Color.Success);
                item.AddAttribute(135, "Label", (string)_localizer["AutoSubmit"]);
                item.AddAttribute(136, "ReadOnly", true);
                item.AddAttribute(137, "Value", _model!.AutoSubmit);
                item.AddAttribute(138, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _model!.AutoSubmit = value));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(140);
            grid.AddAttribute(141, "xs", 12);
            grid.AddAttribute(142, "ChildContent", (RenderFragment)(item =>
            {
                // Middle dividers separate the option fields from the tournaments, data shares and
                // access sections.
                item.OpenComponent<MudDivider>(143);
                item.AddAttribute(144, "DividerType", DividerType.Middle);
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(146);
            grid.AddAttribute(147, "xs", 12);
            grid.AddAttribute(148, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudGrid>(149);
                item.AddAttribute(150, "Justify", Justify.SpaceBetween);
                item.AddAttribute(151, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudItem>(152);
                    header.AddAttribute(153, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenComponent<MudText>(154);
                        cell.AddAttribute(155, "Typo", Typo.subtitle2);
                        cell.AddAttribute(156, "ChildContent", (RenderFragment)(text => text.AddContent(157, (string)_localizer["Tournaments"])));
                        cell.CloseComponent();
                    }));
                    header.CloseComponent();

                    header.OpenComponent<MudItem>(159);
                    header.AddAttribute(160, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenComponent<MudButton>(161);
                        cell.AddAttribute(162, "Size", Size.Small);
                        cell.AddAttribute(163, "Variant", Variant.Filled);
                        cell.AddAttribute(164, "Color", Color.Primary);
                        cell.AddAttribute(165, "StartIcon", Icons.Material.Filled.Add);
                        // Opens the filtered tournament picker. The lookup list is fetched here
                        // the first time only.
                        cell.AddAttribute(166, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, InvokeAddTournamentModal));
                        cell.AddAttribute(167, "ChildContent", (RenderFragment)(button => button.AddContent(168, (string)_localizer["Add tournament"])));
                        cell.CloseComponent();
                    }));
                    header.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(170);
            grid.AddAttribute(171, "xs", 12);
            grid.AddAttribute(172, "ChildContent", (RenderFragment)(item =>
            {
                // Items is the live list from _model, so local adds and removes show up on the
                // next render without assigning the list again.
                item.OpenComponent<MudTable<TournamentResponseItem>>(173);
                item.AddAttribute(174, "Items", _model!.Tournaments);
                item.AddAttribute(175, "HeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudTh>(176);
                    header.AddAttribute(177, "ChildContent", (RenderFragment)(th =>
                    {
                        th.OpenComponent<MudTableSortLabel<TournamentResponseItem>>(178);
                        // The TournamentId column starts in descending order. The other labels
                        // give only a sort name.
                        th.AddAttribute(179, "InitialDirection", SortDirection.Descending);
                        th.AddAttribute(180, "SortLabel", "TournamentId");
                        th.AddAttribute(181, "ChildContent", (RenderFragment)(label => label.AddContent(182, (string)_localizer["TournamentId"])));
                        th.CloseComponent();
                    }));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(184);
                    header.AddAttribute(185, "ChildContent", (RenderFragment)(th =>
                    {
                        th.OpenComponent<MudTableSortLabel<TournamentResponseItem>>(186);
                        th.AddAttribute(187, "SortLabel", "Name");
                        th.AddAttribute(188, "ChildContent", (RenderFragment)(label => label.AddContent(189, (string)_localizer["Name"])));
                        th.CloseComponent();
                    }));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(191);
                    header.AddAttribute(192, "ChildContent", (RenderFragment)(th =>
                    {
                        th.OpenComponent<MudTableSortLabel<TournamentResponseItem>>(193);
                        th.AddAttribute(194, "SortLabel", "Season");
                        th.AddAttribute(195, "ChildContent", (RenderFragment)(label => label.AddContent(196, (string)_localizer["Season"])));
                        th.CloseComponent();
                    }));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(198);
                    header.AddAttribute(199, "ChildContent", (RenderFragment)(th =>
                    {
                        th.OpenComponent<MudTableSortLabel<TournamentResponseItem>>(200);
                        th.AddAttribute(201, "SortLabel", "LeagueId");
                        th.AddAttribute(202, "ChildContent", (RenderFragment)(label => label.AddContent(203, (string)_localizer["League"])));
                        th.CloseComponent();
                    }));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(205);
                    header.AddAttribute(206, "ChildContent", (RenderFragment)(th => th.AddContent(207, (string)_localizer["Actions"])));
                    header.CloseComponent();
                }));
                // RowTemplate builds one row per tournament. Context is that row's item, and the
                // delete button's lambda captures it, so each button acts on its own row.
                item.AddAttribute(208, "RowTemplate", (RenderFragment<TournamentResponseItem>)(context => row =>
                {
                    row.OpenComponent<MudTd>(209);
                    row.AddAttribute(210, "DataLabel", "TournamentId");
                    row.AddAttribute(211, "ChildContent", (RenderFragment)(td => td.AddContent(212, context.TournamentId)));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(214);
                    row.AddAttribute(215, "DataLabel", "Name");
                    row.AddAttribute(216, "ChildContent", (RenderFragment)(td => td.AddContent(217, context.Name)));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(219);
                    row.AddAttribute(220, "DataLabel", "Season");
                    row.AddAttribute(221, "ChildContent", (RenderFragment)(td => td.AddContent(222, context.Season)));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(224);
                    // HideSmall drops the league cell at small breakpoints. DataLabel is the
                    // caption MudBlazor shows when rows stack on narrow screens.
                    row.AddAttribute(225, "HideSmall", true);
                    row.AddAttribute(226, "DataLabel", "League");
                    row.AddAttribute(227, "ChildContent", (RenderFragment)(td => td.AddContent(228, context.League)));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(230);
                    row.AddAttribute(231, "DataLabel", "Actions");
                    row.AddAttribute(232, "ChildContent", (RenderFragment)(td =>
                    {
                        td.OpenComponent<MudIconButton>(233);
                        td.AddAttribute(234, "Size", Size.Small);
                        td.AddAttribute(235, "Icon", Icons.Material.Filled.Delete);
                        td.AddAttribute(236, "Color", Color.Error);
                        // Passes only the tournament id. The handler then finds the item in _model
                        // by that id.
                        td.AddAttribute(237, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRemoveTournamentClicked(context.TournamentId)));
                        td.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(239);
            grid.AddAttribute(240, "xs", 12);
            grid.AddAttribute(241, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudDivider>(242);
                item.AddAttribute(243, "DividerType", DividerType.Middle);
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(245);
            grid.AddAttribute(246, "xs", 12);
            grid.AddAttribute(247, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudGrid>(248);
                item.AddAttribute(249, "Justify", Justify.SpaceBetween);
                item.AddAttribute(250, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudItem>(251);
                    header.AddAttribute(252, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenComponent<MudText>(253);
                        cell.AddAttribute(254, "Typo", Typo.subtitle2);
                        cell.AddAttribute(255, "ChildContent", (RenderFragment)(text => text.AddContent(256, (string)_localizer["Data shares"])));
                        cell.CloseComponent();
                    }));
                    header.CloseComponent();

                    header.OpenComponent<MudItem>(258);
                    header.AddAttribute(259, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenComponent<MudButton>(260);
                        cell.AddAttribute(261, "Size", Size.Small);
                        cell.AddAttribute(262, "Variant", Variant.Filled);
                        cell.AddAttribute(263, "Color", Color.Primary);
                        cell.AddAttribute(264, "StartIcon", Icons.Material.Filled.Add);
                        cell.AddAttribute(265, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, InvokeAddDataShareModal));
                        cell.AddAttribute(266, "ChildContent", (RenderFragment)(button => button.AddContent(267, (string)_localizer["Add data share"])));
                        cell.CloseComponent();
                    }));
                    header.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(269);
            grid.AddAttribute(270, "xs", 12);
            grid.AddAttribute(271, "ChildContent", (RenderFragment)(item =>
            {
                // The data share table renders straight from _model.DataShares, the list that the
                // add and remove handlers change.
                item.OpenComponent<MudTable<DataShareResponseItem>>(272);
                item.AddAttribute(273, "Items", _model!.DataShares);
                item.AddAttribute(274, "HeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudTh>(275);
                    header.AddAttribute(276, "ChildContent", (RenderFragment)(th => th.AddContent(277, (string)_localizer["SourceSnapshot"])));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(279);
                    header.AddAttribute(280, "ChildContent", (RenderFragment)(th => th.AddContent(281, (string)_localizer["SourceQuestion"])));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(283);
                    header.AddAttribute(284, "ChildContent", (RenderFragment)(th => th.AddContent(285, (string)_localizer["ShowAtQuestion"])));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(287);
                    header.AddAttribute(288, "ChildContent", (RenderFragment)(th => th.AddContent(289, (string)_localizer["Actions"])));
                    header.CloseComponent();
                }));
                item.AddAttribute(290, "RowTemplate", (RenderFragment<DataShareResponseItem>)(context => row =>
                {
                    row.OpenComponent<MudTd>(291);
                    row.AddAttribute(292, "DataLabel", "Snapshot");
                    row.AddAttribute(293, "ChildContent", (RenderFragment)(td => td.AddContent(294, context.SourceSnapshotTitle)));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(296);
                    row.AddAttribute(297, "DataLabel", "SourceQuestion");
                    row.AddAttribute(298, "ChildContent", (RenderFragment)(td => td.AddContent(299, context.SourceQuestionText)));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(301);
                    row.AddAttribute(302, "DataLabel", "ShowAtQuestion");
                    row.AddAttribute(303, "ChildContent", (RenderFragment)(td => td.AddContent(304, context.QuestionText)));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(306);
                    row.AddAttribute(307, "DataLabel", "Actions");
                    row.AddAttribute(308, "ChildContent", (RenderFragment)(td =>
                    {
                        td.OpenComponent<MudIconButton>(309);
                        td.AddAttribute(310, "Size", Size.Small);
                        td.AddAttribute(311, "Icon", Icons.Material.Filled.Delete);
                        td.AddAttribute(312, "Color", Color.Error);
                        // Passes the row object itself, which the handler sends as the source of
                        // the remove command and then removes from the list.
                        td.AddAttribute(313, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRemoveDataShareClicked(context)));
                        td.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(315);
            grid.AddAttribute(316, "xs", 12);
            grid.AddAttribute(317, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudDivider>(318);
                item.AddAttribute(319, "DividerType", DividerType.Middle);
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(321);
            grid.AddAttribute(322, "xs", 12);
            grid.AddAttribute(323, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudGrid>(324);
                item.AddAttribute(325, "Justify", Justify.SpaceBetween);
                item.AddAttribute(326, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudItem>(327);
                    header.AddAttribute(328, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenComponent<MudText>(329);
                        cell.AddAttribute(330, "Typo", Typo.subtitle2);
                        cell.AddAttribute(331, "ChildContent", (RenderFragment)(text => text.AddContent(332, (string)_localizer["Access"])));
                        cell.CloseComponent();
                    }));
                    header.CloseComponent();

                    header.OpenComponent<MudItem>(334);
                    header.AddAttribute(335, "ChildContent", (RenderFragment)(cell =>
                    {
                        // The add-access button is the activator of a menu. Its two items open the
                        // personal-access dialog and the role-access dialog.
                        cell.OpenComponent<MudMenu>(336);
                        cell.AddAttribute(337, "Size", Size.Small);
                        cell.AddAttribute(338, "ActivatorContent", (RenderFragment)(activator =>
                        {
                            activator.OpenComponent<MudButton>(339);
                            activator.AddAttribute(340, "Size", Size.Small);
                            activator.AddAttribute(341, "Variant", Variant.Filled);
                            activator.AddAttribute(342, "Color", Color.Primary);
                            activator.AddAttribute(343, "StartIcon", Icons.Material.Filled.Add);
                            activator.AddAttribute(344, "ChildContent", (RenderFragment)(button => button.AddContent(345, (string)_localizer["Add access"])));
                            activator.CloseComponent();
                        }));
                        cell.AddAttribute(346, "ChildContent", (RenderFragment)(menu =>
                        {
                            menu.OpenComponent<MudMenuItem>(347);
                            // The lambda adapts the Task-returning method to the click callback.
                            // The page re-renders after the dialog flow completes.
                            menu.AddAttribute(348, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InvokeAddPersonalAccessModal()));
                            menu.AddAttribute(349, "ChildContent", (RenderFragment)(menuItem => menuItem.AddContent(350, (string)_localizer["Add personal access"])));
                            menu.CloseComponent();

                            menu.OpenComponent<MudMenuItem>(352);
                            menu.AddAttribute(353, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InvokeAddRoleAccessModal()));
                            menu.AddAttribute(354, "ChildContent", (RenderFragment)(menuItem => menuItem.AddContent(355, (string)_localizer["Add role access"])));
                            menu.CloseComponent();
                        }));
                        cell.CloseComponent();
                    }));
                    header.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(357);
            grid.AddAttribute(358, "xs", 12);
            grid.AddAttribute(359, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudTable<AccessResponseItem>>(360);
                // Person and role entries from the one AccessList share this table.
                item.AddAttribute(361, "Items", _model!.AccessList);
                item.AddAttribute(362, "HeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudTh>(363);
                    header.AddAttribute(364, "ChildContent", (RenderFragment)(th => th.AddContent(365, (string)_localizer["PersonId/Role"])));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(367);
                    header.AddAttribute(368, "ChildContent", (RenderFragment)(th =>
                    {
                        th.OpenComponent<MudTableSortLabel<AccessResponseItem>>(369);
                        th.AddAttribute(370, "SortLabel", "Description");
                        th.AddAttribute(371, "ChildContent", (RenderFragment)(label => label.AddContent(372, (string)_localizer["Description"])));
                        th.CloseComponent();
                    }));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(374);
                    header.AddAttribute(375, "ChildContent", (RenderFragment)(th =>
                    {
                        th.OpenComponent<MudTableSortLabel<AccessResponseItem>>(376);
                        th.AddAttribute(377, "SortLabel", "Access");
                        th.AddAttribute(378, "ChildContent", (RenderFragment)(label => label.AddContent(379, (string)_localizer["Access"])));
                        th.CloseComponent();
                    }));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(381);
                    header.AddAttribute(382, "ChildContent", (RenderFragment)(th => th.AddContent(383, (string)_localizer["Actions"])));
                    header.CloseComponent();
                }));
                // The delete button in each row captures that row's AccessResponseItem, so the
                // revoke command is built from the row's own PersonId or Role.
                item.AddAttribute(384, "RowTemplate", (RenderFragment<AccessResponseItem>)(context => row =>
                {
                    row.OpenComponent<MudTd>(385);
                    row.AddAttribute(386, "DataLabel", "PersonId/Role");
                    row.AddAttribute(387, "ChildContent", (RenderFragment)(td =>
                        td.AddContent(388, context.PersonId?.ToString() ?? (string)_localizer[context.Role?.ToString()!])));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(390);
                    row.AddAttribute(391, "DataLabel", "Description");
                    row.AddAttribute(392, "ChildContent", (RenderFragment)(td => td.AddContent(393, context.Description)));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(395);
                    row.AddAttribute(396, "DataLabel", "Access");
                    // The access level is shown as the localized text for its string form.
                    row.AddAttribute(397, "ChildContent", (RenderFragment)(td => td.AddContent(398, (string)_localizer[context.Access.ToString()])));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(400);
                    row.AddAttribute(401, "DataLabel", "Actions");
                    row.AddAttribute(402, "ChildContent", (RenderFragment)(td =>
                    {
                        td.OpenComponent<MudIconButton>(403);
                        td.AddAttribute(404, "Size", Size.Small);
                        td.AddAttribute(405, "Icon", Icons.Material.Filled.Delete);
                        td.AddAttribute(406, "Color", Color.Error);
                        td.AddAttribute(407, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRemoveAccessClicked(context)));
                        td.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
