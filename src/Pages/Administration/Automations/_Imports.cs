// Global using directives

global using Welvevex.Matchreporting.Client.Shared;

using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Blazored.LocalStorage;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;

namespace Welvevex.Matchreporting.Client.Pages.Administration.Automations
{
    /// <summary>
    /// A component with injected services and an empty render tree. The global using above applies
    /// to the whole project, not just this namespace. Creating this component makes Blazor resolve
    /// every [Inject] property, so a missing service registration fails at that point.
    /// </summary>
    public class _Imports : ComponentBase
    {
        /// <summary>
        /// Blazor injects these after construction and before parameters are set. The default!
        /// initializers only suppress nullable warnings until then.
        /// </summary>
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
        /// No frames are added, so an instance of this component renders no output.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
        }
    }
}
