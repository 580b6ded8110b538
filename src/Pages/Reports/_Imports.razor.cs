/*
 * Brings shared namespaces into scope for the Reports folder and declares a component that injects
 * the client's common services: page history, JS interop, local storage, preferences, HTTP,
 * dialogs, snackbar, authorization, navigation, file storage and the mediator.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Blazored.LocalStorage;
using MediatR;
using System.Net.Http;

namespace Welvevex.Matchreporting.Client.Pages.Reports
{
    /// <summary>
    /// The folder's imports, compiled as a component; it renders nothing itself. Its injected
    /// members are private and no page inherits it: each page declares its own injections.
    /// </summary>
    public class _Imports : ComponentBase
    {
        /// <summary>
        /// Each [Inject] property is filled by the component's service provider when an instance is
        /// created. Rendering that instance fails if any of these services is not registered.
        /// </summary>
        [Inject] private PageHistoryManager _pageHistory { get; set; } = default!;
        [Inject] private IJSRuntime _jsRuntime { get; set; } = default!;
        [Inject] private ILocalStorageService _localStorage { get; set; } = default!;
        [Inject] private ClientPreferenceManager _clientPreferenceManager { get; set; } = default!;
        [Inject] private HttpClient _httpClient { get; set; } = default!;
        [Inject] private IDialogService _dialogService { get; set; } = default!;
        [Inject] private ISnackbar _snackBar { get; set; } = default!;
        [Inject] private IAuthorizationService _authorizationService { get; set; } = default!;
        [Inject] private NavigationManager _navigationManager { get; set; } = default!;
        [Inject] private IFileStorageManager _fileManager { get; set; } = default!;
        [Inject] private IMediator _mediator { get; set; } = default!;
    }
}
