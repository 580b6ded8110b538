/*
 * Shows the one action button that fits a report's status and the user's cascaded permissions.
 * BuildRenderTree tests the cases in a fixed order, and the first one that matches renders its
 * button and returns. Clicks are passed on to the parent through the three callback parameters, so
 * the parent does the actual submit, unsubmit or close. When no case matches, a disabled button
 * shows the localized status name instead.
 */
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Shared.Dialogs;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Welvevex.Matchreporting.Client.Models;
using Welvevex.Matchreporting.Client.Services;
using Welvevex.Matchreporting.Application.Features.Reporting.Models;
using MediatR;
using Welvevex.Matchreporting.Shared.Requests.Identity;
using System;
using System.Net.Http;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Core.Enums;

namespace Welvevex.Matchreporting.Client.Shared.Reports
{
    /// <summary>
    /// Draws its markup by hand in BuildRenderTree. It expects State to be supplied, because every
    /// branch reads State.Status.
    /// </summary>
    public class ReportActionComponent : ComponentBase
    {
        private const string DoneIcon = Icons.Material.Outlined.Done;
        private const string DoneAllIcon = Icons.Material.Outlined.DoneAll;

        [Parameter] public Guid ReportId { get; set; }
        [Parameter] public ReportStateModel State { get; set; }
        [Parameter] public EventCallback OnReportUnSubmitClicked { get; set; }
        [Parameter] public EventCallback OnReportSubmitClicked { get; set; }
        [Parameter] public EventCallback OnReportCloseClicked { get; set; }
        [CascadingParameter] public ReportAccessPermissions Permissions { get; set; }

        [Inject] private IStringLocalizer<ReportActionComponent> _localizer { get; set; }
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
        /// Each branch uses its own range of sequence numbers (0-5, 6-14, 15-20, 21-26). This lets
        /// Blazor's diff treat a change of branch as a different button rather than patching
        /// attributes across branches.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A null Permissions counts as no rights. An editor sees Submit only while the report
            // is in progress and State.IsValid is true. An in-progress report that is not valid
            // falls through to the disabled status button.
            if ((Permissions?.CanEdit ?? false) && State.Status == ReportStatus.InProgress && State.IsValid)
            {
                builder.OpenComponent<MudButton>(0);
                builder.AddAttribute(1, "Color", Color.Primary);
                builder.AddAttribute(2, "EndIcon", DoneIcon);
                // Wraps the parent's parameterless callback so it fits MudButton's
                // MouseEventArgs-typed OnClick. The click args are not passed on.
                builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnReportSubmitClicked));
                builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(5, _localizer["Submit"].Value);
                }));
                builder.CloseComponent();
                return;
            }

            // This is tested before the review branch. A user who can both edit and review a
            // Submitted report therefore gets the unsubmit button, not Close.
            if ((Permissions?.CanEdit ?? false) && State.Status == ReportStatus.Submitted)
            {
                builder.OpenComponent<MudButton>(6);
                builder.AddAttribute(7, "Color", Color.Primary);
                builder.AddAttribute(8, "EndIcon", DoneIcon);
                builder.AddAttribute(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnReportUnSubmitClicked));
                builder.AddAttribute(10, "ChildContent", (RenderFragment)(content =>
                {
                    // The label is built from the localized status name with the localized
                    // "UnSubmit" in parentheses. For example, a Submitted report reads "Submitted
                    // (UnSubmit)" when the resource keys map to themselves.
                    content.AddContent(11, _localizer[State.Status.ToString()].Value);
                    content.AddContent(12, " (");
                    content.AddContent(13, _localizer["UnSubmit"].Value);
                    content.AddContent(14, ")");
                }));
                builder.CloseComponent();
                return;
            }

            // Reviewers can close a report only when it is InReview or Submitted. With any other
            // status they fall through to the disabled button.
            if (Permissions?.CanReview ?? false)
            {
                if (State.Status == ReportStatus.InReview || State.Status == ReportStatus.Submitted)
                {
                    builder.OpenComponent<MudButton>(15);
                    builder.AddAttribute(16, "Color", Color.Primary);
                    builder.AddAttribute(17, "EndIcon", DoneAllIcon);
                    builder.AddAttribute(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnReportCloseClicked));
                    builder.AddAttribute(19, "ChildContent", (RenderFragment)(content =>
                    {
                        content.AddContent(20, _localizer["Close"].Value);
                    }));
                    builder.CloseComponent();
                    return;
                }
            }

            // This is the fallback for every other combination, including no permissions at all.
            // The button is always disabled and only shows where the report stands.
            builder.OpenComponent<MudButton>(21);
            builder.AddAttribute(22, "Variant", Variant.Filled);
            builder.AddAttribute(23, "Disabled", true);
            builder.AddAttribute(24, "Color", Color.Primary);
            builder.AddAttribute(25, "ChildContent", (RenderFragment)(content =>
            {
                // The localizer key is the enum member's name, so each ReportStatus value needs a
                // matching resource entry to show translated text.
                content.AddContent(26, _localizer[State.Status.ToString()].Value);
            }));
            builder.CloseComponent();
        }
    }
}
