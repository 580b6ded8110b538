/*
 * Renders a report time field as a MudTimePicker. It binds the stored value as a nullable TimeSpan
 * through the inherited GetValue and SetValue. Editable is set, so a time can be typed as well as
 * picked. The label and placeholder come from the TimeField definition. Visibility, disabled state
 * and validation messages come from inherited methods.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Blazored.LocalStorage;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Forms.Fields;

namespace Welvevex.Matchreporting.Client.Shared.Reports.Fields;

public class TimeInputField : BaseInputField
{
    [Parameter] public TimeField Field { get; set; }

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

    protected override Guid FieldId => Field.FieldId;

    protected override object DefaultValue => Field.DefaultValue;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTimePicker>(0);
        builder.AddAttribute(1, "Class", IsFieldVisible() ? "" : "d-none");
        // The value is read as TimeSpan? so that a field with no stored time shows an empty picker
        // instead of a zero time.
        builder.AddAttribute(2, "Time", GetValue<TimeSpan?>());
        // Clearing the picker stores null.
        builder.AddAttribute(3, "TimeChanged", EventCallback.Factory.Create<TimeSpan?>(this, value => SetValue(value)));
        builder.AddAttribute(4, "Label", ShowLabel ? Field.Label : null);
        builder.AddAttribute(5, "Variant", Style);
        // Lets the user type a time straight into the input as well as choosing it from the
        // picker.
        builder.AddAttribute(6, "Editable", true);
        builder.AddAttribute(7, "Placeholder", Field.Placeholder);
        // The delegate is typed TimeSpan? to match the picker's value type. The argument is
        // ignored, and the messages come from OnValidateField.
        builder.AddAttribute(8, "Validation", new Func<TimeSpan?, IEnumerable<string>>(value => OnValidateField()));
        builder.AddAttribute(9, "Disabled", IsFieldDisabled());
        builder.CloseComponent();
    }
}
