/*
 * Shows a question taken from another report as a read-only QuestionComponent. A caption header
 * above it names the source report. The question is loaded through an IQuestionService: either the
 * one the parent passes in, or a SharedQuestionService built at initialization from the share's
 * report id and question. All data comes from Model, which must be set before the first render.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Reporting.Models;
using Welvevex.Matchreporting.Client.Services;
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
    public class SharedQuestionComponent : ComponentBase
    {
        [Parameter] public ReportDataShareModel Model { get; set ; }
        [Parameter] public IQuestionService Service { get; set; }

        [Inject] private IStringLocalizer<SharedQuestionComponent> _localizer { get; set; }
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

        /// <summary>
        /// Runs once per component instance. A Service supplied later, or a change to Model after
        /// this point, does not rebuild the service created here.
        /// </summary>
        protected override void OnInitialized()
        {
            if (Service == null)
            {
                // The fallback service is built from the same SharedReportId and SharedQuestion
                // that are passed to QuestionComponent below, so the service and the rendered
                // question refer to the same source.
                Service = new SharedQuestionService(_mediator, Model.SharedReportId, Model.SharedQuestion);
            }
            base.OnInitialized();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.OpenComponent<QuestionComponent>(1);
            builder.AddAttribute(2, "TextTypo", Typo.subtitle1);
            builder.AddAttribute(3, "ReportId", Model.SharedReportId);
            builder.AddAttribute(4, "Question", Model.SharedQuestion);
            builder.AddAttribute(5, "Service", Service);
            // IsReadOnly is always true, so a shared question can be viewed here but not answered.
            builder.AddAttribute(6, "IsReadOnly", true);
            // The SharedHeader fragment lets QuestionComponent place this source caption wherever
            // it draws its header.
            builder.AddAttribute(7, "SharedHeader", (RenderFragment)(header =>
            {
                header.OpenComponent<MudText>(8);
                header.AddAttribute(9, "Typo", Typo.caption);
                header.AddAttribute(10, "ChildContent", (RenderFragment)(text =>
                {
                    // The b element stays open until after the i element closes. The result is a
                    // bold "Source form:" label followed by the source title, which is both bold
                    // and italic.
                    text.OpenElement(11, "b");
                    text.AddContent(12, _localizer["Source form:"].Value);
                    text.AddContent(13, " ");
                    text.OpenElement(14, "i");
                    text.AddContent(15, Model.SharedReportTitle);
                    text.CloseElement();
                    text.CloseElement();
                }));
                header.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
