/*
 * Serves the /authentication/{action} route to any visitor, signed in or not, by building a
 * RemoteAuthenticatorView in code instead of markup. The action segment from the route is passed
 * straight through, so the authenticator view decides which sign-in or sign-out step to run. This
 * component only replaces two of the view's outcome screens, login failure and completed logout,
 * with fixed headings.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using MudBlazor;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Identity.Authentication;
using System.Net.Http;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using MediatR;

namespace Welvevex.Matchreporting.Client.Pages
{
    [Route("/authentication/{action}")]
    [AllowAnonymous]
    public class AuthenticationComponent : ComponentBase
    {
        #region Parameters

        /// <summary>
        /// Bound from the {action} route segment; the value is forwarded unchanged to
        /// RemoteAuthenticatorView, which interprets it.
        /// </summary>
        [Parameter]
        public string Action { get; set; }

        [Inject]
        private ILogger<AuthenticationComponent> _logger { get; set; }

        [Inject]
        private IUserManager _manager { get; set; }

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

        /// <summary>
        /// Sequence numbers are fixed literals so the renderer can match frames between renders;
        /// numbers computed at run time would break that diffing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RemoteAuthenticatorView>(0);
            builder.AddAttribute(1, nameof(RemoteAuthenticatorView.Action), Action);
            // The failure message supplied by the view is received as the lambda parameter but not
            // rendered, so the same heading appears for any failed login.
            builder.AddAttribute(2, nameof(RemoteAuthenticatorView.LogInFailed), (RenderFragment<string>)(message => content =>
            {
                // A RenderFragment writes into its own builder, so sequence numbers inside it only
                // need to be stable within that fragment.
                content.AddMarkupContent(3, "<h2>Your have canceled the Login action.</h2>");
            }));
            builder.AddAttribute(4, nameof(RemoteAuthenticatorView.LogOutSucceeded), (RenderFragment)(content =>
            {
                content.AddMarkupContent(5, "<h2>The Logout action was completed successfully.</h2>");
            }));
            builder.CloseComponent();
        }
    }
}
