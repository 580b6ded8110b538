/*
 * Displays one dashboard figure as a card. The Count parameter appears in large, centered h1 text
 * tinted by the Color parameter, and the Title sits as a centered subtitle in a second card
 * section beneath it. The tree is built by hand from nested RenderFragment lambdas, and each
 * section opens and closes its own MudCardContent. Nothing is fetched or changed here: the parent
 * supplies all three values, and a re-render follows whenever they change.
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
using Welvevex.Matchreporting.Forms;

namespace Welvevex.Matchreporting.Client.Shared.Reports
{
    public partial class DashboardCounterComponent : ComponentBase
    {
        [Parameter]
        public string Title { get; set; }
        [Parameter]
        public int Count { get; set; }
        [Parameter]
        public MudBlazor.Color Color { get; set; }

        #region Services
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

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals, unique across the nested fragments, so Blazor's
            // diff can match each frame between renders. They must stay constant rather than be
            // computed.
            builder.OpenComponent<MudCard>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardContent>(2);
                card.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<MudText>(4);
                    content.AddAttribute(5, "Align", Align.Center);
                    content.AddAttribute(6, "Typo", Typo.h1);
                    // Here Color is the component's parameter, not the enum, so the parent's
                    // chosen color is passed straight to the MudText.
                    content.AddAttribute(7, "Color", Color);
                    // AddContent renders the integer's text form, so a count of 0 shows as "0"
                    // rather than an empty card.
                    content.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, Count)));
                    content.CloseComponent();
                }));
                card.CloseComponent();

                // This second section is a sibling of the first inside the card, so the title
                // always sits below the number.
                card.OpenComponent<MudCardContent>(10);
                card.AddAttribute(11, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<MudText>(12);
                    content.AddAttribute(13, "Align", Align.Center);
                    content.AddAttribute(14, "Typo", Typo.subtitle1);
                    // A null Title leaves the subtitle empty while the card and count still
                    // render.
                    content.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, Title)));
                    content.CloseComponent();
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
