using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Welvevex.Matchreporting.Client;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Microsoft.JSInterop;
using MudBlazor;
using MudBlazor.Utilities;
using Welvevex.Matchreporting.Client.Extensions;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Shared.Layouts;
using Blazored.LocalStorage;
using Color=MudBlazor.Color;
using MediatR;

#pragma warning disable IDE1006

namespace Welvevex.Matchreporting.Client.Pages.Administration.Templates;

/// <summary>
/// Derives from ComponentBase so the Inject attributes are resolved from the service container when
/// the component is created.
/// </summary>
public class _Imports : ComponentBase{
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
    /// <summary>
    /// The mediator injected here is the same kind of service that View uses to send its queries
    /// and commands.
    /// </summary>
    [Inject] private IMediator _mediator { get; set; }
}
