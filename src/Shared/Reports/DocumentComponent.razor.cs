/*
 * Shows a dialog for one match that offers three Word documents: the match report and an
 * indictment for each team. Each is fetched through the document manager under a localized file
 * name built from the match. Every download raises a shared counter before awaiting the manager
 * and lowers it afterward, with a re-render on each change, so the spinner row and the Cancel/Ok
 * action follow that counter. All downloads pass the token of one CancellationTokenSource. The
 * single action button either cancels that token together with the dialog or simply closes it.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Authorization;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Blazored.LocalStorage;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components.Web;
using MediatR;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Documents;
using System.Threading;
using Welvevex.Matchreporting.Application.Features.Models;
using System;

namespace Welvevex.Matchreporting.Client.Shared.Reports
{
    public partial class DocumentComponent : ComponentBase
    {
        private const string DownloadIcon = Icons.Material.Filled.FileDownload;

        [CascadingParameter]
        private MudDialogInstance MudDialog { get; set; }
        /// <summary>
        /// Supplies the match id, the ToSimpleString text used in every file name, and the team
        /// abbreviations for the indictments, so it must be set before any button is clicked.
        /// </summary>
        [Parameter]
        public MatchModel Model { get; set; }

        /// <summary>
        /// Drives both the spinner row and the Cancel/Ok label, and decides in Close whether the
        /// token gets cancelled. It stays set until the last running download ends.
        /// </summary>
        bool IsLoading => _runningDownloads > 0;

        /// <summary>How many downloads are running.</summary>
        int _runningDownloads;

        #region Services
        [Inject]
        private IDocumentManager _documentManager { get; set; }
        [Inject]
        private IStringLocalizer<DocumentComponent> _localizer { get; set; }
        [Inject]
        private PageHistoryManager _pageHistory { get; set; }
        [Inject]
        private IJSRuntime _jsRuntime { get; set; }
        [Inject]
        private ILocalStorageService _localStorage { get; set; }
        [Inject]
        private ClientPreferenceManager _clientPreferenceManager { get; set; }
        [Inject]
        private HttpClient _httpClient { get; set; }
        [Inject]
        private IDialogService _dialogService { get; set; }
        [Inject]
        private ISnackbar _snackBar { get; set; }
        [Inject]
        private IAuthorizationService _authorizationService { get; set; }
        [Inject]
        private NavigationManager _navigationManager { get; set; }
        [Inject]
        private IFileStorageManager _fileManager { get; set; }
        [Inject]
        private IMediator _mediator { get; set; }
        #endregion
        /// <summary>
        /// Created once per component instance and handed to every download, so one Cancel reaches
        /// every download running at that moment.
        /// </summary>
        CancellationTokenSource _cts = new();

        /// <summary>
        /// Declared async void so it fits the Action that the buttons take. The click does not
        /// await it, and the counter is lowered after the manager's task completes.
        /// </summary>
        public async void DownloadMatchoverview()
        {
            UpdateLoadingState(true);
            // The localizer looks up the translated pattern and fills its {0} with the match's
            // ToSimpleString text, so the file name follows the current culture's wording.
            await _documentManager.DownloadMatchoverviewAsStream(Model.MatchId,
                _localizer["{0}_Matchreport.docx", Model.ToSimpleString()],
                _cts.Token);
            UpdateLoadingState(false);
        }

        public async void DownloadIndictmentHomeTeam()
        {
            UpdateLoadingState(true);
            // Same flow as the match report, with the home team's NameAbbr filling {1} in the file
            // name. The away-team method differs only in the team and the manager call.
            await _documentManager.DownloadIndictmentHomeTeamAsStream(Model.MatchId,
                _localizer["{0}_Indictment_{1}.docx", Model.ToSimpleString(), Model.HomeTeam.NameAbbr],
                _cts.Token);
            UpdateLoadingState(false);
        }

        public async void DownloadIndictmentAwayTeam()
        {
            UpdateLoadingState(true);
            await _documentManager.DownloadIndictmentAwayTeamAsStream(Model.MatchId,
                 _localizer["{0}_Indictment_{1}.docx", Model.ToSimpleString(), Model.AwayTeam.NameAbbr],
                _cts.Token);
            UpdateLoadingState(false);
        }

        /// <summary>
        /// Counting instead of toggling lets downloads overlap. Start A (1), start B (2), A ends
        /// (1) and the spinner stays, B ends (0) and it disappears. The click's automatic re-render
        /// happens when the Action returns, before the awaited download ends, so StateHasChanged is
        /// what makes the drop to zero visible.
        /// </summary>
        private void UpdateLoadingState(bool isLoading)
        {
            _runningDownloads += isLoading ? 1 : -1;
            StateHasChanged();
        }

        private void Close()
        {
            // While downloads are still running, the shared token is cancelled so they are told to
            // stop, and the dialog instance is cancelled too. The Close call below runs in both
            // cases.
            if (IsLoading)
            {
                _cts.Cancel();
                MudDialog.Cancel();
            }    
            MudDialog.Close();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudDialog>(0);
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
                            text.AddContent(10, _localizer["Click on a report to download:"].Value)));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(11);
                    grid.AddAttribute(12, "xs", 12);
                    // The method group is passed as an Action, so a click runs the download
                    // directly through DownloadButton's callback.
                    grid.AddAttribute(13, "ChildContent", DownloadButton(DownloadMatchoverview, _localizer["Match report"].Value));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(14);
                    grid.AddAttribute(15, "xs", 12);
                    grid.AddAttribute(16, "ChildContent", DownloadButton(DownloadIndictmentHomeTeam, _localizer["Hometeam Indictment"].Value));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(17);
                    grid.AddAttribute(18, "xs", 12);
                    grid.AddAttribute(19, "ChildContent", DownloadButton(DownloadIndictmentAwayTeam, _localizer["Awayteam Indictment"].Value));
                    grid.CloseComponent();

                    // This row is added to the tree only while the counter is above zero, and the
                    // re-render from UpdateLoadingState adds or removes it.
                    if (IsLoading)
                    {
                        grid.OpenComponent<MudItem>(20);
                        grid.AddAttribute(21, "xs", 12);
                        grid.AddAttribute(22, "Class", "d-flex justify-center");
                        grid.AddAttribute(23, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudProgressCircular>(24);
                            item.AddAttribute(25, "Color", Color.Primary);
                            item.AddAttribute(26, "Indeterminate", true);
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();
                    }
                }));
                content.CloseComponent();
            }));
            builder.AddAttribute(27, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(28);
                actions.AddAttribute(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                actions.AddAttribute(30, "ChildContent", (RenderFragment)(text =>
                    text.AddContent(31, IsLoading ? _localizer["Cancel"].Value : _localizer["Ok"].Value)));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Returns a fragment that serves as each MudItem's content. Its sequence numbers restart
        /// at 0 because the fragment is rendered as its own content block, separate from the
        /// dialog's frames.
        /// </summary>
        private RenderFragment DownloadButton(Action onClick, string text) => item =>
        {
            item.OpenComponent<MudButton>(0);
            item.AddAttribute(1, "Variant", Variant.Filled);
            item.AddAttribute(2, "Color", Color.Primary);
            item.AddAttribute(3, "StartIcon", DownloadIcon);
            // Any download can be started while another is still running; both share the same
            // token, and the spinner stays until the last one finishes.
            item.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            item.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(6, text)));
            item.CloseComponent();
        };
    }
}
