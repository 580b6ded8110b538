/*
 * Declares part of the SectionView component: it takes a section model and an edit flag from its
 * parent, and has the framework inject localization, navigation, dialog, snackbar, storage, HTTP,
 * authorization, file and mediator services.
 */
using Blazored.FluentValidation;
using Blazored.LocalStorage;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using Microsoft.JSInterop;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Fields;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using System.Net.Http;
using System.Net.Http.Json;
using MediatR;
using Microsoft.Extensions.Localization;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;

namespace Welvevex.Matchreporting.Client.Shared.Administration.Templates;

public partial class SectionView
{
    [Parameter] public SectionModel Model { get; set; }
    /// <summary>
    /// Defaults to false when the parent does not set it.
    /// </summary>
    [Parameter] public bool CanEdit { get; set; }
    /// <summary>
    /// The framework fills each injected property when it creates the component, before any
    /// lifecycle method runs. Each service must be registered in the container, or creating the
    /// component fails.
    /// </summary>
    [Inject] private IStringLocalizer<SectionView> _localizer { get; set; }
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
