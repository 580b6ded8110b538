/*
 * Global using directives that make these namespaces available in every C# file of the project, so
 * the components need no per-file usings for them. Duplicated entries in the list have no extra
 * effect. The _Imports class is a Blazor component whose only members are injected service
 * properties.
 */
global using global::System;
global using global::System.Collections.Generic;
global using global::System.IO;
global using global::System.Linq;
global using global::System.Net.Http;
global using global::System.Net.Http.Json;
global using global::System.Threading;
global using global::System.Threading.Tasks;
global using global::Microsoft.AspNetCore.Authorization;
global using global::Microsoft.AspNetCore.Components.Authorization;
global using global::Microsoft.AspNetCore.Components.Forms;
global using global::Microsoft.AspNetCore.Components.Routing;
global using global::Microsoft.AspNetCore.Components.Web;
global using global::Microsoft.Extensions.Localization;
global using global::Microsoft.JSInterop;
global using System.Security.Claims;
global using Welvevex.Matchreporting.Client.Infrastructure.Auth;
global using Microsoft.AspNetCore.Components;
global using Microsoft.AspNetCore.Components.Rendering;
global using Microsoft.AspNetCore.WebUtilities;
global using Microsoft.Extensions.Localization;
global using Microsoft.JSInterop;
global using MudBlazor;
global using Blazored.LocalStorage;
global using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
global using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
global using System.Net.Http;
global using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
global using MediatR;

namespace Welvevex.Matchreporting.Client.Shared.Reports
{
    /// <summary>
    /// As a ComponentBase, any rendered instance has each [Inject] property filled from the service
    /// container at creation. If any of these service types is not registered, creating the
    /// component throws.
    /// </summary>
    public class _Imports : ComponentBase
    {
        [Inject] private PageHistoryManager _pageHistory { get; set; }
        [Inject] private IJSRuntime _jsRuntime { get; set; }
        [Inject] private ILocalStorageService _localStorage { get; set; }
        [Inject] private ClientPreferenceManager _clientPreferenceManager { get; set; }
        [Inject] private HttpClient _httpClient { get; set; }
        [Inject] private IDialogService _dialogService { get; set; }
        [Inject] private ISnackbar _snackBar { get; set; }
        [Inject] private IAuthorizationService _authorizationService { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }
        [Inject] private IFileStorageManager _fileManager { get; set; }
        [Inject] private IMediator _mediator { get; set; }
    }
}
