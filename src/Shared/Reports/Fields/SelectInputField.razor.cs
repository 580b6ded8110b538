/*
 * Renders a report select field as a MudSelect<string>. BuildRenderTree builds it in one of two
 * forms, chosen by Field.SelectMultiple. Both forms read the stored value with the inherited
 * GetValue<IEnumerable<string>>, so the value is kept as a sequence of strings. The multi-select
 * form writes the whole selection back through SetValue, and the single-select form wraps the
 * chosen value in a one-element array. Both forms take visibility, disabled state and validation
 * messages from inherited methods, and both list Field.Options as MudSelectItem children.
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
using System.Linq;

namespace Welvevex.Matchreporting.Client.Shared.Reports.Fields;

public class SelectInputField : BaseInputField
{
    [Parameter] public SelectField Field { get; set; }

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

    /// <summary>
    /// The default is the plural DefaultValues, which fits the sequence shape that both render
    /// branches read and write.
    /// </summary>
    protected override object DefaultValue => Field.DefaultValues;

    /// <summary>
    /// Turns each selected value into the Text of the first option whose Value equals it, then
    /// joins the texts with ", ". For example, values ["a","c"] with options a→Alpha and c→Gamma
    /// give "Alpha, Gamma". First throws InvalidOperationException if a selected value matches no
    /// option.
    /// </summary>
    private string FormatSelectedValues(List<string> values)
    {
        return string.Join(", ", values.Select(item => Field.Options.First(option => option.Value.Equals(item)).Text));
    }

    /// <summary>
    /// Holds MudSelect's single Value in the multi-select branch and is updated only by that
    /// branch's ValueChanged callback. It never reaches SetValue, so the stored selection comes
    /// only from SelectedValuesChanged.
    /// </summary>
    private string BugFixValueBind;

    protected override void OnInitialized()
    {
        base.OnInitialized();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The two branches use separate sequence-number ranges (0–19 and 20–36). Because of this,
        // the render diff treats a switch between branches as a different component and does not
        // patch one into the other.
        if (Field.SelectMultiple)
        {
            builder.OpenComponent<MudSelect<string>>(0);
            // "d-none" hides the select but keeps it in the render tree, so its component state is
            // kept while it is hidden.
            builder.AddAttribute(1, "Class", IsFieldVisible() ? "" : "d-none");
            builder.AddAttribute(2, "SelectedValues", GetValue<IEnumerable<string>>());
            builder.AddAttribute(3, "SelectedValuesChanged", EventCallback.Factory.Create<IEnumerable<string>>(this, value => SetValue(value)));
            builder.AddAttribute(4, "Label", ShowLabel ? Field.Label : null);
            builder.AddAttribute(5, "Dense", true);
            builder.AddAttribute(6, "Variant", Style);
            builder.AddAttribute(7, "MultiSelection", Field.SelectMultiple);
            builder.AddAttribute(8, "Placeholder", Field.Placeholder);
            builder.AddAttribute(9, "Disabled", IsFieldDisabled());
            builder.AddAttribute(10, "Clearable", true);
            // The value MudSelect passes in is ignored, and the messages come from
            // OnValidateField.
            builder.AddAttribute(11, "Validation", new Func<string, IEnumerable<string>>(value => OnValidateField()));
            // Shows the selected options' texts, not their raw values, in the closed select.
            builder.AddAttribute(12, "MultiSelectionTextFunc", new Func<List<string>, string>(FormatSelectedValues));
            builder.AddAttribute(13, "Value", BugFixValueBind);
            builder.AddAttribute(14, "ValueChanged", EventCallback.Factory.Create<string>(this, value => BugFixValueBind = value));
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(optionsBuilder =>
            {
                // The foreach variable is a new variable on each pass, so every text fragment
                // shows its own option's Text.
                foreach (var item in Field.Options)
                {
                    optionsBuilder.OpenComponent<MudSelectItem<string>>(16);
                    optionsBuilder.AddAttribute(17, "Value", item.Value);
                    optionsBuilder.AddAttribute(18, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(19, item.Text)));
                    optionsBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudSelect<string>>(20);
        builder.AddAttribute(21, "Class", IsFieldVisible() ? "" : "d-none");
        // An empty stored sequence gives null here, which shows no selection.
        builder.AddAttribute(22, "Value", GetValue<IEnumerable<string>>().FirstOrDefault());
        // A cleared select sends null, which is stored as a one-element array holding null, not as
        // an empty sequence.
        builder.AddAttribute(23, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SetValue(new[] { value })));
        builder.AddAttribute(24, "Label", ShowLabel ? Field.Label : null);
        builder.AddAttribute(25, "Dense", true);
        builder.AddAttribute(26, "Variant", Style);
        builder.AddAttribute(27, "MultiSelection", Field.SelectMultiple);
        builder.AddAttribute(28, "Placeholder", Field.Placeholder);
        builder.AddAttribute(29, "Disabled", IsFieldDisabled());
        builder.AddAttribute(30, "Clearable", true);
        builder.AddAttribute(31, "Validation", new Func<string, IEnumerable<string>>(value => OnValidateField()));
        builder.AddAttribute(32, "ChildContent", (RenderFragment)(optionsBuilder =>
        {
            foreach (var item in Field.Options)
            {
                optionsBuilder.OpenComponent<MudSelectItem<string>>(33);
                optionsBuilder.AddAttribute(34, "Value", item.Value);
                optionsBuilder.AddAttribute(35, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(36, item.Text)));
                optionsBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }
}
