/*
 * Renders a checkbox field as a nullable-bool MudCheckBox wrapped in a MudField. The value is
 * bound to the answer row through the base-class GetValue and SetValue. The error display and the
 * visibility class are applied to both the wrapper and the inner checkbox.
 */
using Welvevex.Matchreporting.Client.Shared.Reports.Fields;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Welvevex.Matchreporting.Forms;
using Welvevex.Matchreporting.Forms.Fields;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Claims;
using Welvevex.Matchreporting.Client.Infrastructure.Auth;
using Microsoft.AspNetCore.WebUtilities;
using Blazored.LocalStorage;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using MediatR;

namespace Welvevex.Matchreporting.Client.Shared.Reports.Fields
{
    public class CheckboxInputField : BaseInputField
    {
        /// <summary>
        /// The renderer resolves each injected property when it creates the component; a service
        /// type with no registration makes creation throw.
        /// </summary>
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
        
        [Parameter]
        public CheckboxField Field { get; set; }

        protected override Guid FieldId => Field.FieldId;
        
        protected override object? DefaultValue => Field.DefaultValue;

        /// <summary>
        /// Sequence numbers are fixed literals because Blazor's diffing matches frames by them, so
        /// they must stay unique and stable.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudField>(0);
            // Errors holds the result of the last OnValidateField call, so the displayed error
            // lags until the checkbox's validation runs again.
            builder.AddAttribute(1, "Error", Errors.Any());
            builder.AddAttribute(2, "ErrorText", string.Join(" ", Errors));
            builder.AddAttribute(3, "Variant", Style);
            builder.AddAttribute(4, "InnerPadding", false);
            // IsFieldVisible runs twice per render. The second call sees _isCurrentlyVisible
            // already updated, so it can never trigger a second Reset.
            builder.AddAttribute(5, "Class", IsFieldVisible() ? "" : "d-none");
            builder.AddAttribute(6, "Disabled", IsFieldDisabled());
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudCheckBox<bool?>>(8);
                content.AddAttribute(9, "Class", IsFieldVisible() ? "" : "d-none");
                content.AddAttribute(10, "Error", Errors.Any());
                content.AddAttribute(11, "ErrorText", string.Join(" ", Errors));
                // The answer row must hold a bool or null for this field, or the cast throws
                // during rendering.
                content.AddAttribute(12, "Value", GetValue<bool?>());
                content.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<bool?>(this, value => SetValue(value)));
                // The incoming value is ignored. Validation checks whatever the answer row
                // currently holds, using the question's rules.
                content.AddAttribute(14, "Validation", (Func<bool?, IEnumerable<string>>)(value => OnValidateField()));
                content.AddAttribute(15, "Label", ShowLabel ? Field.Label : null);
                // When EnableUnidentifiedState is true, the checkbox can also take null as a third
                // state, so the answer may be true, false or null.
                content.AddAttribute(16, "TriState", Field.EnableUnidentifiedState);
                content.AddAttribute(17, "Disabled", IsFieldDisabled());
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
