/*
 * Save control for one answer row. It renders a spinner while an operation is in progress, and
 * otherwise a save icon button that is enabled only when the answer is modified and valid. The
 * three state flags arrive as named cascading values. A click calls SaveAsync on the cascaded
 * AnswerRowComponent. A tooltip explains the current state.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;

namespace Welvevex.Matchreporting.Client.Shared.Reports
{
    public class StatusButtonComponent : ComponentBase
    {
        [Inject] private IStringLocalizer<StatusButtonComponent> _localizer { get; set; }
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
        /// These Name values must match the names the ancestor uses when it cascades them, or the
        /// properties stay false.
        /// </summary>
        [CascadingParameter(Name = "IsModified")]
        public bool IsModified { get; set; }
        [CascadingParameter(Name = "IsValid")]
        public bool IsValid { get; set; }

        [CascadingParameter(Name = "IsOperationInProgress")]
        public bool IsOperationInProgress { get; set; }

        [CascadingParameter]
        public AnswerRowComponent AnswerRowComponent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var tooltip = GetTooltip();
            builder.OpenComponent<MudTooltip>(0);
            builder.AddAttribute(1, "Text", tooltip);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                // Returning early renders only the spinner. The separate sequence ranges, 3–6 and
                // 7–12, keep the two branches distinct for diffing.
                if (IsOperationInProgress)
                {
                    content.OpenComponent<MudProgressCircular>(3);
                    content.AddAttribute(4, "Color", Color.Success);
                    content.AddAttribute(5, "Size", Size.Small);
                    content.AddAttribute(6, "Indeterminate", true);
                    content.CloseComponent();
                    return;
                }

                content.OpenComponent<MudIconButton>(7);
                content.AddAttribute(8, "Disabled", !IsModified || !IsValid);
                content.AddAttribute(9, "Color", Color.Success);
                content.AddAttribute(10, "Icon", Icons.Material.Filled.Save);
                content.AddAttribute(11, "aria-label", "save");
                content.AddAttribute(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Button_OnSave));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private string GetTooltip()
        {
            // The arms are tried from top to bottom. For (false, false, false), the first arm
            // matches, so "not valid" takes precedence over "not modified". States such as (false,
            // true, true) or (true, false, true) reach the default "An error has occurred." text.
            return (IsModified, IsValid, IsOperationInProgress) switch
            {
                (_, false, false) => _localizer["Answer is not valid and cannot be saved."],
                (false, _, false) => _localizer["Answer has not been modified."],
                (true, true, false) => _localizer["Save"],
                (true, true, true) => _localizer["An operation is already in progress."],
                _ => _localizer["An error has occurred."]
            };
        }

        private async Task Button_OnSave()
        {
            // The flags are checked again at click time, because the cascaded values may have
            // changed since the button was rendered. A click during an operation or on an invalid
            // answer therefore does nothing.
            if (IsModified && IsValid && !IsOperationInProgress)
            {
                await AnswerRowComponent.SaveAsync();
            }
        }
    }
}
