/*
 * Renders a date field as an editable MudDatePicker bound to the answer row. The picked date is
 * written back with SetValue. Validation and the hidden state come from the base class.
 */
using Welvevex.Matchreporting.Client.Shared.Reports.Fields;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Welvevex.Matchreporting.Forms;
using Welvevex.Matchreporting.Forms.Fields;
using MudBlazor;
using System;
using System.Collections.Generic;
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
using Welvevex.Matchreporting.Forms.Extensions;
using Welvevex.Matchreporting.Client.Infrastructure.Auth;
using Microsoft.AspNetCore.WebUtilities;
using Blazored.LocalStorage;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using MediatR;

namespace Welvevex.Matchreporting.Client.Shared.Reports.Fields
{
    public class DateInputField : BaseInputField
    {
        /// <summary>
        /// Injected properties are resolved when the component is created; an unregistered service
        /// makes creation throw.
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
        public DateField Field { get; set; }

        protected override Guid FieldId => Field.FieldId;
        
        protected override object? DefaultValue => Field.DefaultValue;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDatePicker>(0);
            // Hiding uses the d-none CSS class, so the picker stays in the render tree. This
            // IsFieldVisible call may reset the stored date to DefaultValue during the render.
            builder.AddAttribute(1, "Class", IsFieldVisible() ? "" : "d-none");
            // The answer row must hold a DateTime or null for this field; any other stored type
            // makes the cast throw.
            builder.AddAttribute(2, "Date", GetValue<DateTime?>());
            builder.AddAttribute(3, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => SetValue(value)));
            // The candidate date is ignored. Errors are computed from the answer row's stored
            // answer, and the returned strings become the picker's error text.
            builder.AddAttribute(4, "Validation", (Func<DateTime?, IEnumerable<string>>)(value => OnValidateField()));
            builder.AddAttribute(5, "Label", ShowLabel ? Field.Label : null);
            builder.AddAttribute(6, "Placeholder", Field.Placeholder);
            // Editable lets the user type a date as text as well as choose one from the calendar.
            builder.AddAttribute(7, "Editable", true);
            builder.AddAttribute(8, "Variant", Style);
            builder.AddAttribute(9, "Disabled", IsFieldDisabled());
            builder.CloseComponent();
        }
    }
}
