/*
 * Renders the delete control for one answer row. Content supplied by the caller replaces the
 * control entirely. Otherwise a small delete icon button appears only when the row's question uses
 * a TableFieldSet, and any other field set renders nothing. The button reads its question and
 * sends its click through the AnswerRowComponent cascaded from the enclosing row, so the component
 * needs that cascade to render.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Authorization;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Blazored.LocalStorage;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components.Web;
using MediatR;
using Welvevex.Matchreporting.Forms;
using Welvevex.Matchreporting.Forms.FieldSets;

namespace Welvevex.Matchreporting.Client.Shared.Reports
{
    public partial class AnswerRowDeleteButtonComponent : ComponentBase
    {
        private const string DeleteIcon = Icons.Material.Filled.Delete;

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public bool DeleteDisabled { get; set; }

        [CascadingParameter]
        public AnswerRowComponent AnswerRowComponent { get; set; }

        /// <summary>
        /// Read through the cascaded row's Service on every access, so the cascaded
        /// AnswerRowComponent must be set before rendering.
        /// </summary>
        public Question Question => AnswerRowComponent.Service.Question;

        #region Services
        [Inject]
        private IStringLocalizer<AnswerRowDeleteButtonComponent> _localizer { get; set; }
        [Inject]
        private PageHistoryManager _pageHistory { get; set; }
        [Inject]
        private IJSRuntime _jsRuntime { get; set; }
        [Inject]
        private ILocalStorageService _localStorage { get; set; }
        [Inject]
        private ClientPreferenceManager _clientPreferenceManager { get; set; }
        [Inject]
        private HttpClient _httpClient { get; set; }
        [Inject]
        private IDialogService _dialogService { get; set; }
        [Inject]
        private ISnackbar _snackBar { get; set; }
        [Inject]
        private IAuthorizationService _authorizationService { get; set; }
        [Inject]
        private NavigationManager _navigationManager { get; set; }
        [Inject]
        private IFileStorageManager _fileManager { get; set; }
        [Inject]
        private IMediator _mediator { get; set; }
        #endregion

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Custom content takes precedence, and the early return keeps the default button from
            // rendering alongside it.
            if (ChildContent != null)
            {
                builder.AddContent(0, ChildContent);
                return;
            }

            // Only table-style field sets get a delete button; for every other field set the
            // component renders nothing.
            if (Question.FieldSet is TableFieldSet)
            {
                builder.OpenComponent<MudIconButton>(1);
                builder.AddAttribute(2, "Size", Size.Small);
                builder.AddAttribute(3, "Icon", DeleteIcon);
                // While DeleteDisabled is true the button ignores clicks, so the row's DeleteAsync
                // is not reached.
                builder.AddAttribute(4, "Disabled", DeleteDisabled);
                // The callback is created with this component as its receiver, so this component
                // is re-rendered once the row's DeleteAsync task completes.
                builder.AddAttribute(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AnswerRowComponent.DeleteAsync()));
                builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
                    content.AddContent(7, _localizer["Delete row"].Value)));
                builder.CloseComponent();
            }
        }
    }
}
