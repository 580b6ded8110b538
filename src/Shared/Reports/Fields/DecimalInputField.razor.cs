/*
 * Renders a decimal field as a MudNumericField of nullable decimal bound to the answer row. The
 * step, minimum, maximum and placeholder come from the field definition. Validation and visibility
 * come from the base class, as in the other field components.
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
    public class DecimalInputField : BaseInputField
    {
        /// <summary>
        /// Each injected property is resolved by the renderer at creation; a missing registration
        /// throws then.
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
        public DecimalField Field { get; set; }

        protected override Guid FieldId => Field.FieldId;
        
        protected override object? DefaultValue => Field.DefaultValue;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudNumericField<decimal?>>(0);
            // d-none hides the field without removing it. Calling IsFieldVisible here may reset
            // the value to DefaultValue when the field has just become hidden.
            builder.AddAttribute(1, "Class", IsFieldVisible() ? "" : "d-none");
            // The answer row must hold a decimal or null for this field; a value stored as another
            // numeric type, such as an int, fails the unboxing cast.
            builder.AddAttribute(2, "Value", GetValue<decimal?>());
            builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => SetValue(value)));
            // The validator ignores its argument and validates the stored answer, returning
            // Question.Validate's messages as the field's errors.
            builder.AddAttribute(4, "Validation", (Func<decimal?, IEnumerable<string>>)(value => OnValidateField()));
            builder.AddAttribute(5, "Label", ShowLabel ? Field.Label : null);
            builder.AddAttribute(6, "Variant", Style);
            builder.AddAttribute(7, "Placeholder", Field.Placeholder);
            // Step, MinValue and MaxValue are handed to the numeric field as its increment and
            // bounds. This component adds no range checks of its own beyond Question.Validate.
            builder.AddAttribute(8, "Step", Field.Step);
            builder.AddAttribute(9, "Min", Field.MinValue);
            builder.AddAttribute(10, "Max", Field.MaxValue);
            builder.AddAttribute(11, "Disabled", IsFieldDisabled());
            builder.CloseComponent();
        }
    }
}
