/*
 * Shows a dialog that explains what an automation does and runs the given ExecuteAutomationCommand
 * through MediatR. It then lists the messages from the result. Two flags control the view:
 * IsRunning shows a spinner and disables the run button, and IsCompleted shows the messages, keeps
 * the run button disabled, disables Cancel and enables Close. Cancel trips the token that Run
 * passes to Send and dismisses the dialog. Close hands the command back as the dialog's OK result.
 * The render tree is built by hand rather than from markup.
 */
using Blazored.LocalStorage;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Administration.Automations.Commands;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using System;
using System.Net.Http;
using System.Security.Claims;
using System.Threading;

namespace Welvevex.Matchreporting.Client.Shared.Administration.Automations
{
    public class ExecuteAutomationModal : ComponentBase
    {
        /// <summary>
        /// Shared by Run and Cancel: Run passes its token to Send, and Cancel trips it so an
        /// in-flight run ends. It is created once per component, so after a cancel any later run
        /// would get an already-cancelled token.
        /// </summary>
        CancellationTokenSource _source = new CancellationTokenSource();

        /// <summary>
        /// Supplied by the enclosing dialog host, and used by Close and Cancel to dismiss this
        /// dialog.
        /// </summary>
        [CascadingParameter]
        private MudDialogInstance MudDialog { get; set; } = null!;

        /// <summary>
        /// The command sent unchanged by Run, and returned as the dialog result by Close.
        /// </summary>
        [Parameter]
        public ExecuteAutomationCommand Model { get; set; } = null!;

        [Inject] private IStringLocalizer<ExecuteAutomationModal> _localizer { get; set; } = null!;
        [Inject] private PageHistoryManager _pageHistory { get; set; } = null!;
        [Inject] private IJSRuntime _jsRuntime { get; set; } = null!;
        [Inject] private ILocalStorageService _localStorage { get; set; } = null!;
        [Inject] private ClientPreferenceManager _clientPreferenceManager { get; set; } = null!;
        [Inject] private HttpClient _httpClient { get; set; } = null!;
        [Inject] private IDialogService _dialogService { get; set; } = null!;
        [Inject] private ISnackbar _snackBar { get; set; } = null!;
        [Inject] private IAuthorizationService _authorizationService { get; set; } = null!;
        [Inject] private NavigationManager _navigationManager { get; set; } = null!;
        [Inject] private IFileStorageManager _fileManager { get; set; } = null!;
        [Inject] private IMediator _mediator { get; set; } = null!;

        /// <summary>
        /// Neither flag is ever reset, so once a run has completed the dialog cannot run again and
        /// can only be closed.
        /// </summary>
        private bool IsRunning;
        private bool IsCompleted;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudGrid>(2);
                content.AddAttribute(3, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(4);
                    grid.AddAttribute(5, "xs", 12);
                    grid.AddAttribute(6, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudText>(7);
                        item.AddAttribute(8, "Typo", Typo.body1);
                        item.AddAttribute(9, "ChildContent", (RenderFragment)(text =>
                        {
                            text.AddContent(10, _localizer["Execution of an automation updates all open (draft, published, touched) reports to the current version. If an already given answer becomes invalid it is deleted."].Value);
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(12);
                    grid.AddAttribute(13, "xs", 12);
                    grid.AddAttribute(14, "Class", "d-flex justify-center");
                    grid.AddAttribute(15, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudButton>(16);
                        // Because of this check, a click made while a Send is still awaiting
                        // cannot start a second one.
                        item.AddAttribute(17, "Disabled", IsRunning || IsCompleted);
                        // Run is an async void method, so this callback wraps it as a plain
                        // Action. Blazor re-renders once Run returns at its first await, which is
                        // when the spinner and the disabled state first appear.
                        item.AddAttribute(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Run));
                        item.AddAttribute(19, "Color", Color.Primary);
                        item.AddAttribute(20, "Variant", Variant.Filled);
                        item.AddAttribute(21, "ChildContent", (RenderFragment)(text =>
                        {
                            text.AddContent(22, _localizer["Run Automation"].Value);
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    if (IsRunning)
                    {
                        grid.OpenComponent<MudItem>(23);
                        grid.AddAttribute(24, "xs", 12);
                        grid.AddAttribute(25, "Class", "d-flex justify-center");
                        grid.AddAttribute(26, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudProgressCircular>(27);
                            item.AddAttribute(28, "Color", Color.Primary);
                            item.AddAttribute(29, "Indeterminate", true);
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();
                    }

                    // _result is assigned before IsCompleted is set, so it is never read while it
                    // is still unassigned. Each message gets its own full-width row; for example,
                    // three messages give three MudItem rows. The loop reuses sequence numbers 30
                    // to 36 on each pass, as generated Razor code does for repeated content.
                    if (IsCompleted)
                    {
                        foreach (var message in _result.Messages)
                        {
                            grid.OpenComponent<MudItem>(30);
                            grid.AddAttribute(31, "xs", 12);
                            grid.AddAttribute(32, "ChildContent", (RenderFragment)(item =>
                            {
                                item.OpenComponent<MudText>(33);
                                item.AddAttribute(34, "Typo", Typo.body1);
                                item.AddAttribute(35, "ChildContent", (RenderFragment)(text =>
                                {
                                    text.AddContent(36, message);
                                }));
                                item.CloseComponent();
                            }));
                            grid.CloseComponent();
                        }
                    }
                }));
                content.CloseComponent();
            }));
            builder.AddAttribute(37, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(38);
                // Cancel stays available while a run is in progress, so a long run can be stopped.
                // It is disabled once the run has completed.
                actions.AddAttribute(39, "Disabled", IsCompleted);
                actions.AddAttribute(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(41, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(42, _localizer["Cancel"].Value);
                }));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(44);
                // Close is enabled only after a completed run, so the OK result is returned only
                // when the command has finished.
                actions.AddAttribute(45, "Disabled", !IsCompleted);
                actions.AddAttribute(46, "Color", Color.Success);
                actions.AddAttribute(47, "Variant", Variant.Filled);
                actions.AddAttribute(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                actions.AddAttribute(49, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(50, _localizer["Close"].Value);
                }));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Async void because it is wired as a click handler. A cancellation ends the run without
        /// messages and clears IsRunning.
        /// </summary>
        public async void Run()
        {
            // Set before the await so that the re-render following the handler's synchronous part
            // shows the spinner.
            IsRunning = true;

            try
            {
                // The result is stored before IsCompleted is set, so the message loop in
                // BuildRenderTree can read _result.Messages.
                _result = await _mediator.Send(Model, _source.Token);
                IsCompleted = true;
            }
            catch (OperationCanceledException)
            {
                // Cancel closed the dialog; nothing is left to show.
            }
            finally
            {
                // Runs on success, on cancellation and on any other exception, so the spinner
                // never stays on.
                IsRunning = false;
            }

            // Blazor cannot see the continuation of an async void method after the first await, so
            // without this call the messages and button states would not refresh when Send
            // finishes.
            StateHasChanged();
        }

        private void Close()
        {
            // Returns the command to whoever opened the dialog, as a successful result.
            MudDialog.Close(DialogResult.Ok(Model));
        }

        private void Cancel()
        {
            // The token is tripped first, so the pending Send observes cancellation before the
            // dialog is dismissed.
            _source.Cancel();
            MudDialog.Cancel();
        }

        /// <summary>
        /// Assigned only by Run, and read only when IsCompleted is true.
        /// </summary>
        private IResult _result = null!;
    }
}
