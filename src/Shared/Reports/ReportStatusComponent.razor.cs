/*
 * Renders a report status as a MudChip whose colour comes from the status itself and whose text is
 * the localized status name. Size and Variant are passed straight through to the chip. If the
 * parent leaves them unset, the chip gets the default value of each enum. The component holds no
 * state, so each render reflects only the current parameters.
 */
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Welvevex.Matchreporting.Core.Enums;
using MediatR;
using Welvevex.Matchreporting.Client.Extensions.Reports;
using System.Net.Http;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;

namespace Welvevex.Matchreporting.Client.Shared.Reports
{
    public class ReportStatusComponent : ComponentBase
    {
        [Parameter] public ReportStatus Status { get; set; }
        [Parameter] public MudBlazor.Size Size { get; set; }
        [Parameter] public Variant Variant { get; set; }

        [Inject] private IStringLocalizer<ReportStatusComponent> _localizer { get; set; }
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

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudChip<string>>(0);
            builder.AddAttribute(1, "Size", Size);
            builder.AddAttribute(2, "Variant", Variant);
            // The colour is worked out by the GetColor extension on ReportStatus. This keeps the
            // chip's colour mapping in one place shared with other callers.
            builder.AddAttribute(3, "Color", Status.GetColor());
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
            {
                // The chip's text is keyed by the enum member name, the same way
                // ReportActionComponent labels its status button. Both depend on the same
                // per-status resource entries.
                content.AddContent(5, _localizer[Status.ToString()].Value);
            }));
            builder.CloseComponent();
        }
    }
}
