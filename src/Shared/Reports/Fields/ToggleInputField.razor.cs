/*
 * Renders a two-state report field as a MudSwitch<string>. The stored value is the string Value of
 * either the ToggleOn or the ToggleOff option. FieldOptionConverter maps those strings to and from
 * the bool the switch works with. The text next to the switch is the Text of the option matching
 * the stored value, or the localized "None" when neither option matches. Visibility, disabled
 * state and validation messages come from inherited methods.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Blazored.LocalStorage;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Forms.Fields;
using System.Linq;

namespace Welvevex.Matchreporting.Client.Shared.Reports.Fields;

public class ToggleInputField : BaseInputField
{
    [Inject] private IStringLocalizer<ToggleField> _localizer { get; set; }
    [Parameter] public ToggleField Field { get; set; }
    /// <summary>
    /// Compares each option's Value with the stored string using ==, ToggleOn first. It returns
    /// null when the stored value matches neither option. If both options have the same Value,
    /// ToggleOn wins.
    /// </summary>
    public FieldOption SelectedOption => Options.FirstOrDefault(p => p.Value == GetValue<string>());
    /// <summary>
    /// Builds a new two-element array on each access, always in the order ToggleOn, ToggleOff.
    /// </summary>
    public IEnumerable<FieldOption> Options => new[]
    {
        Field.ToggleOn,
        Field.ToggleOff
    };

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
        builder.OpenComponent<MudSwitch<string>>(0);
        builder.AddAttribute(1, "Class", IsFieldVisible() ? "" : "d-none");
        builder.AddAttribute(2, "Value", GetValue<string>());
        builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SetValue(value)));
        // A new converter is built on every render from the current Field, so it always compares
        // against the current option values.
        builder.AddAttribute(4, "Converter", new FieldOptionConverter(Field));
        builder.AddAttribute(5, "Color", Color.Primary);
        builder.AddAttribute(6, "Validation", new Func<string, IEnumerable<string>>(value => OnValidateField()));
        builder.AddAttribute(7, "Disabled", IsFieldDisabled());
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(contentBuilder =>
            contentBuilder.AddContent(9, SelectedOption?.Text ?? _localizer["None"].Value)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Plugs into MudBlazor's BoolConverter through two delegates. SetFunc maps a stored string to
    /// bool?, and GetFunc maps bool? back to a string.
    /// </summary>
    public class FieldOptionConverter : BoolConverter<string>
    {
        readonly ToggleField _field;

        public FieldOptionConverter(ToggleField field)
        {
            _field = field;
            SetFunc = OnSet;
            GetFunc = OnGet;
        }

        /// <summary>
        /// True gives ToggleOn.Value, and both false and null give ToggleOff.Value, so an
        /// indeterminate switch converts to the off value. Any exception, such as a missing option,
        /// is reported through UpdateGetError and produces null.
        /// </summary>
        private string OnGet(bool? value)
        {
            try
            {
                return value == true ? _field.ToggleOn.Value : _field.ToggleOff.Value;
            }
            catch (Exception ex)
            {
                UpdateGetError($"Conversion error: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// A null string gives null. A match with ToggleOn gives true and a match with ToggleOff
        /// gives false; ToggleOn is checked first. Any other string gives null. Only
        /// FormatException is reported through UpdateSetError, and other exceptions propagate to
        /// the caller.
        /// </summary>
        private bool? OnSet(string arg)
        {
            if (arg == null) return null;

            try
            {
                if (arg == _field.ToggleOn.Value) return true;
                if (arg == _field.ToggleOff.Value) return false;
                return null;
            }
            catch (FormatException ex)
            {
                UpdateSetError($"Conversion error: {ex.Message}");
                return null;
            }
        }
    }
}
