/*
 * Renders a report text field as a MudTextField<string>. It reads and writes the value as a plain
 * string through the inherited GetValue<string> and SetValue. The label, placeholder, input mask
 * and line count come from the TextField definition. Visibility, disabled state and validation
 * messages come from inherited methods.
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

public class TextInputField : BaseInputField
{
    [Parameter] public TextField Field { get; set; }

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
        builder.OpenComponent<MudTextField<string>>(0);
        // A hidden field gets the "d-none" class and stays in the render tree, so it keeps its
        // component state.
        builder.AddAttribute(1, "Class", IsFieldVisible() ? "" : "d-none");
        builder.AddAttribute(2, "Value", GetValue<string>());
        builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SetValue(value)));
        // Passing null when ShowLabel is false renders the field without a label.
        builder.AddAttribute(4, "Label", ShowLabel ? Field.Label : null);
        builder.AddAttribute(5, "Variant", Style);
        builder.AddAttribute(6, "Placeholder", Field.Placeholder);
        // A null, empty or whitespace-only Mask gives null, so no mask is applied. Any other
        // string becomes a PatternMask that constrains what can be typed.
        builder.AddAttribute(7, "Mask", string.IsNullOrWhiteSpace(Field.Mask) ? null : new PatternMask(Field.Mask));
        // Rows sets how many text lines the field shows, so a value above one gives a multi-line
        // input.
        builder.AddAttribute(8, "Lines", Field.Rows);
        // The text passed in by MudTextField is ignored, and the messages come from
        // OnValidateField.
        builder.AddAttribute(9, "Validation", new Func<string, IEnumerable<string>>(value => OnValidateField()));
        builder.AddAttribute(10, "Disabled", IsFieldDisabled());
        builder.CloseComponent();
    }
}
