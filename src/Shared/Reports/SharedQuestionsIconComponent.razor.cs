/*
 * Shows an icon button whose tooltip lists every question shared into the current context. Each
 * share is drawn by SharedQuestionComponent. The Shares parameter setter pairs each share model
 * with its own SharedQuestionService and keeps the pairs in _shares. The tooltip then hands each
 * prebuilt service to its SharedQuestionComponent, so the child does not build another one.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Reporting.Models;
using Welvevex.Matchreporting.Client.Services;
using System.Linq;
using System.Net.Http;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;

namespace Welvevex.Matchreporting.Client.Shared.Reports
{
    public class SharedQuestionsIconComponent : ComponentBase
    {

        /// <summary>
        /// Maps each share model to the service that loads its question. It is null when no shares
        /// were supplied.
        /// </summary>
        private System.Collections.Generic.IDictionary<Application.Features.Reporting.Models.ReportDataShareModel, IQuestionService> _shares;
        [Parameter]
        public System.Collections.Generic.IEnumerable<Application.Features.Reporting.Models.ReportDataShareModel> Shares
        {
            // The getter returns a fresh array of the dictionary keys, so callers cannot change
            // _shares through it.
            get => _shares?.Keys.ToArray();
            // Blazor assigns parameters each time the parent re-renders, so this setter runs again
            // and builds new service instances every time. It relies on _mediator already being
            // injected, because injection happens before parameters are set. Two entries that
            // compare equal under the model's equality make ToDictionary throw ArgumentException.
            set
            {
                _shares = value is not null
                    ? value.ToDictionary(p => p, p => (IQuestionService)new SharedQuestionService(_mediator, p.SharedReportId, p.SharedQuestion))
                    : null;
            }
        }

        [Inject] private IStringLocalizer<SharedQuestionsIconComponent> _localizer { get; set; }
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
            builder.OpenComponent<MudTooltip>(0);
            builder.AddAttribute(1, "Color", Color.Transparent);
            builder.AddAttribute(2, "Placement", Placement.Bottom);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudIconButton>(4);
                content.AddAttribute(5, "Size", MudBlazor.Size.Medium);
                content.AddAttribute(6, "Icon", Icons.Material.Filled.TextSnippet);
                content.AddAttribute(7, "Color", Color.Primary);
                content.CloseComponent();
            }));
            // A null _shares renders an empty div, so the tooltip still opens but shows nothing.
            builder.AddAttribute(8, "TooltipContent", (RenderFragment)(tooltip =>
            {
                tooltip.OpenElement(9, "div");
                if (_shares is not null)
                {
                    foreach (var share in _shares)
                    {
                        // Every child in the loop uses sequence number 10 with no key, so Blazor
                        // matches the children by position when the list changes.
                        tooltip.OpenComponent<SharedQuestionComponent>(10);
                        tooltip.AddAttribute(11, "Model", share.Key);
                        tooltip.AddAttribute(12, "Service", share.Value);
                        tooltip.CloseComponent();
                    }
                }
                tooltip.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
