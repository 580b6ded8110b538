/*
 * Renders an editor for one form-template field definition as a MudBlazor grid built by hand in
 * the render tree, and picks its rows by the runtime type of Model. Every field gets common rows
 * for id, label and placeholder. A type-specific block follows, which edits that subtype's
 * settings, its option lists or its allowed MIME types. Edits are written straight back into the
 * Model object through the setter lambdas handed to AddBoundInput, and CanEdit switches every
 * input and button to read-only or disabled. Changes that no bound input reports itself go to the
 * cascaded EditContext through NotifyChanged, and new MIME types come from a modal dialog whose
 * result is appended to the model's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using Blazored.LocalStorage;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using MediatR;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Fields;

namespace Welvevex.Matchreporting.Client.Shared.Administration.Templates
{
    public class FieldView : ComponentBase
    {
        /// <summary>
        /// Choices for the general upload size limit. Each pairs the byte count stored in the model
        /// with the label shown in the select, and the first entry is the model's own default
        /// constant.
        /// </summary>
        private static readonly (long Size, string Text)[] FileSizes =
        {
            (FileFieldModel.DefaultMaxFileSize, "5MB"),
            (10496000L, "10MB"),
            (15744000L, "15MB"),
            (31488000L, "30MB")
        };

        /// <summary>
        /// Same shape as FileSizes, offered by the second select, which sets the limit for video
        /// uploads.
        /// </summary>
        private static readonly (long Size, string Text)[] VideoFileSizes =
        {
            (FileFieldModel.DefaultMaxVideoFileSize, "30MB"),
            (104960000L, "100MB"),
            (314880000L, "300MB"),
            (1074790400L, "1GB")
        };

        /// <summary>
        /// The form this view sits in, if any; it is told of the changes made by the option table
        /// and the default-value selects, which have no For expression.
        /// </summary>
        [CascadingParameter] private EditContext _editContext { get; set; }

        [Inject] private IStringLocalizer<FieldView> _localizer { get; set; }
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
        /// The field definition being edited. It must be set before the first render, because the
        /// title and the common rows read it directly. The grid content is rebuilt from it on each
        /// render, so a different subtype brings up a different block.
        /// </summary>
        [Parameter]
        public FieldModel Model { get; set; }
        /// <summary>
        /// False makes every input read-only and disables the add and delete buttons. The FieldId
        /// input is read-only either way.
        /// </summary>
        [Parameter]
        public bool CanEdit { get; set; }

        /// <summary>
        /// The grid's content is passed as a delegate rather than built here, so it runs whenever
        /// MudGrid renders its child content and reads Model and CanEdit at that time.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)BuildGridContent);
            builder.CloseComponent();
        }

        /// <summary>
        /// Each AddItem gets its own block of sequence numbers spaced by ten, because AddItem uses
        /// the given number and up to three above it; keeping the blocks apart stops two items from
        /// sharing a sequence in Blazor's diff. A null md makes the item full width at every size,
        /// while 6 puts two items side by side from medium screens up.
        /// </summary>
        private void BuildGridContent(RenderTreeBuilder builder)
        {
            AddItem(builder, 0, null, title =>
            {
                title.OpenComponent<MudText>(0);
                title.AddAttribute(1, "Typo", Typo.subtitle1);
                title.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, GetName())));
                title.CloseComponent();
            });
            // The id is shown for reference only: readOnly is fixed to true, so it cannot be
            // edited even when CanEdit is true.
            AddItem(builder, 10, null, item => AddBoundInput<MudTextField<Guid>, Guid>(item, () => Model.FieldId, _localizer["FieldId"], true, "Value", Model.FieldId, value => Model.FieldId = value));
            AddItem(builder, 20, 6, item => AddBoundInput<MudTextField<string>, string>(item, () => Model.Label, _localizer["Label"], !CanEdit, "Value", Model.Label, value => Model.Label = value));
            AddItem(builder, 30, 6, item => AddBoundInput<MudTextField<string>, string>(item, () => Model.Placeholder, _localizer["Placeholder"], !CanEdit, "Value", Model.Placeholder, value => Model.Placeholder = value));

            // Only the first matching type test below runs, so a Model of none of these types
            // shows just the title, id, label and placeholder.
            if (Model is TextFieldModel textField)
            {
                AddItem(builder, 40, 6, item => AddBoundInput<MudTextField<string>, string>(item, () => textField.Mask, _localizer["RegExprMask"], !CanEdit, "Value", textField.Mask, value => textField.Mask = value));
                AddItem(builder, 50, 6, item => AddBoundInput<MudNumericField<int>, int>(item, () => textField.Rows, _localizer["Rows"], !CanEdit, "Value", textField.Rows, value => textField.Rows = value));
                AddItem(builder, 60, null, item => AddBoundInput<MudTextField<string>, string>(item, () => textField.DefaultValue, _localizer["DefaultValue"], !CanEdit, "Value", textField.DefaultValue, value => textField.DefaultValue = value));
            }
            else if (Model is IntFieldModel intField)
            {
                // Step is passed on to the min, max and default inputs so their arrow buttons move
                // by the chosen amount; for example, with Step 5 an up arrow on a default of 10
                // gives 15.
                AddItem(builder, 70, null, item => AddBoundInput<MudNumericField<int>, int>(item, () => intField.Step, _localizer["Step"], !CanEdit, "Value", intField.Step, value => intField.Step = value));
                AddItem(builder, 80, 6, item => AddBoundInput<MudNumericField<int?>, int?>(item, () => intField.MinValue, _localizer["MinValue"], !CanEdit, "Value", intField.MinValue, value => intField.MinValue = value,
                    ("Step", (int?)intField.Step)));
                AddItem(builder, 90, 6, item => AddBoundInput<MudNumericField<int?>, int?>(item, () => intField.MaxValue, _localizer["MaxValue"], !CanEdit, "Value", intField.MaxValue, value => intField.MaxValue = value,
                    ("Step", (int?)intField.Step)));
                // The default input is bounded by the current MinValue and MaxValue. These are
                // read at render time, so a changed bound reaches the default input on the next
                // render.
                AddItem(builder, 100, null, item => AddBoundInput<MudNumericField<int?>, int?>(item, () => intField.DefaultValue, _localizer["DefaultValue"], !CanEdit, "Value", intField.DefaultValue, value => intField.DefaultValue = value,
                    ("Step", (int?)intField.Step), ("Min", intField.MinValue), ("Max", intField.MaxValue)));
            }
            else if (Model is DecimalFieldModel decimalField)
            {
                // Same layout as the integer block, with decimal inputs; the casts give the Step
                // option the same nullable type as the input's value.
                AddItem(builder, 110, null, item => AddBoundInput<MudNumericField<decimal>, decimal>(item, () => decimalField.Step, _localizer["Step"], !CanEdit, "Value", decimalField.Step, value => decimalField.Step = value));
                AddItem(builder, 120, 6, item => AddBoundInput<MudNumericField<decimal?>, decimal?>(item, () => decimalField.MinValue, _localizer["MinValue"], !CanEdit, "Value", decimalField.MinValue, value => decimalField.MinValue = value,
                    ("Step", (decimal?)decimalField.Step)));
                AddItem(builder, 130, 6, item => AddBoundInput<MudNumericField<decimal?>, decimal?>(item, () => decimalField.MaxValue, _localizer["MaxValue"], !CanEdit, "Value", decimalField.MaxValue, value => decimalField.MaxValue = value,
                    ("Step", (decimal?)decimalField.Step)));
                AddItem(builder, 140, null, item => AddBoundInput<MudNumericField<decimal?>, decimal?>(item, () => decimalField.DefaultValue, _localizer["DefaultValue"], !CanEdit, "Value", decimalField.DefaultValue, value => decimalField.DefaultValue = value,
                    ("Step", (decimal?)decimalField.Step), ("Min", decimalField.MinValue), ("Max", decimalField.MaxValue)));
            }
            else if (Model is DateFieldModel dateField)
            {
                // The date and time pickers bind through Date and Time rather than Value, so
                // valueName sets both the value attribute and the name of its Changed callback.
                AddItem(builder, 150, null, item => AddBoundInput<MudDatePicker, DateTime?>(item, () => dateField.DefaultValue, _localizer["DefaultValue"], !CanEdit, "Date", dateField.DefaultValue, value => dateField.DefaultValue = value));
            }
            else if (Model is TimeFieldModel timeField)
            {
                // Editable true lets the user type the time instead of only picking it from the
                // clock.
                AddItem(builder, 160, null, item => AddBoundInput<MudTimePicker, TimeSpan?>(item, () => timeField.DefaultValue, "Time", !CanEdit, "Time", timeField.DefaultValue, value => timeField.DefaultValue = value,
                    ("Editable", true)));
            }
            else if (Model is CheckboxFieldModel checkboxField)
            {
                AddItem(builder, 170, null, item => AddBoundInput<MudCheckBox<bool>, bool>(item, () => checkboxField.EnableUnidentifiedState, _localizer["EnableUnidentifiedState"], !CanEdit, "Value", checkboxField.EnableUnidentifiedState, value => checkboxField.EnableUnidentifiedState = value));
                // TriState follows EnableUnidentifiedState, so the default checkbox offers the
                // null third state only while that setting is on.
                AddItem(builder, 180, null, item => AddBoundInput<MudCheckBox<bool?>, bool?>(item, () => checkboxField.DefaultValue, _localizer["DefaultValue"], !CanEdit, "Value", checkboxField.DefaultValue, value => checkboxField.DefaultValue = value,
                    ("TriState", checkboxField.EnableUnidentifiedState)));
            }
            else if (Model is SelectFieldModel selectField)
            {
                // Turning SelectMultiple on or off changes the MultiSelection mode of the
                // default-value select below on the next render. Values already in DefaultValues
                // are kept as they are.
                AddItem(builder, 190, null, item => AddBoundInput<MudCheckBox<bool>, bool>(item, () => selectField.SelectMultiple, _localizer["Enable select multiple"], !CanEdit, "Value", selectField.SelectMultiple, value => selectField.SelectMultiple = value));
                AddItem(builder, 200, null, item => BuildOptionsTable(item, selectField.Options));
                AddItem(builder, 210, null, item => BuildDefaultValuesSelect(item, selectField));
            }
            else if (Model is RadioFieldModel radioField)
            {
                AddItem(builder, 220, null, item => BuildOptionsTable(item, radioField.Options));
                // The choices are the radio options' Value strings, shown with their Text, so the
                // default can only be picked from options already in the table, and one value is
                // kept in DefaultValue.
                AddItem(builder, 230, null, item => AddBoundInput<MudSelect<string>, string>(item, null, _localizer["DefaultValue"], !CanEdit, "Value", radioField.DefaultValue, value => { radioField.DefaultValue = value; NotifyChanged(); },
                    ("HelperText", (string)_localizer["Pick default values from options"]), ("ChildContent", OptionItems(radioField.Options))));
            }
            else if (Model is FileFieldModel fileField)
            {
                // Min 1 keeps the spinner from going below one file; null leaves the count unset.
                AddItem(builder, 240, null, item => AddBoundInput<MudNumericField<int?>, int?>(item, () => fileField.MaxAllowedFiles, _localizer["MaxAllowedFiles"], !CanEdit, "Value", fileField.MaxAllowedFiles, value => fileField.MaxAllowedFiles = value,
                    ("Min", (int?)1)));
                // The chosen item's byte count from FileSizes is stored in MaxAllowedFileSize; the
                // label text is for display only.
                AddItem(builder, 250, null, item => AddBoundInput<MudSelect<long>, long>(item, () => fileField.MaxAllowedFileSize, _localizer["MaxAllowedFileSize"], !CanEdit, "Value", fileField.MaxAllowedFileSize, value => fileField.MaxAllowedFileSize = value,
                    ("ChildContent", FileSizeItems(FileSizes))));
                AddItem(builder, 260, null, item => AddBoundInput<MudSelect<long>, long>(item, () => fileField.MaxAllowedFileSizeVideos, _localizer["MaxAllowedFileSizeVideos"], !CanEdit, "Value", fileField.MaxAllowedFileSizeVideos, value => fileField.MaxAllowedFileSizeVideos = value,
                    ("ChildContent", FileSizeItems(VideoFileSizes))));
                AddItem(builder, 270, null, item => BuildMimeTypeList(item, fileField));
            }
        }

        /// <summary>
        /// Wraps content in a MudItem that is always full width on extra-small screens. md is added
        /// only when given, and otherwise its slot is skipped; for example, sequence 20 with md 6
        /// uses 20 for the item, 21 for xs, 22 for md and 23 for the content.
        /// </summary>
        private static void AddItem(RenderTreeBuilder builder, int sequence, int? md, RenderFragment content)
        {
            builder.OpenComponent<MudItem>(sequence);
            builder.AddAttribute(sequence + 1, "xs", 12);
            if (md.HasValue)
            {
                builder.AddAttribute(sequence + 2, "md", md.Value);
            }
            builder.AddAttribute(sequence + 3, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders one input of type TComponent with two-way binding done by hand. The value goes
        /// in under valueName, and setValue is wrapped as the matching callback, so for valueName
        /// Date the component receives Date and DateChanged. Each extra option tuple becomes one
        /// more attribute by name, which lets callers add Step, Min, Max or ChildContent without
        /// new overloads.
        /// </summary>
        private void AddBoundInput<TComponent, T>(RenderTreeBuilder builder, Expression<Func<T>> field, string label, bool readOnly, string valueName, T value, Action<T> setValue, params (string Name, object Value)[] options)
            where TComponent : IComponent
        {
            builder.OpenComponent<TComponent>(0);
            // For links the input to the model property for validation messages. Callers that pass
            // null, such as the radio default select, get no such link.
            if (field != null)
            {
                builder.AddAttribute(1, "For", field);
            }
            builder.AddAttribute(2, "Label", label);
            builder.AddAttribute(3, "ReadOnly", readOnly);
            builder.AddAttribute(4, valueName, value);
            // Creating the callback with this as receiver makes the component re-render after the
            // setter runs, so dependent inputs such as the bounds of the default value pick up the
            // new value.
            builder.AddAttribute(5, valueName + "Changed", EventCallback.Factory.Create(this, setValue));
            foreach (var (name, optionValue) in options)
            {
                builder.AddAttribute(6, name, optionValue);
            }
            builder.CloseComponent();
        }

        /// <summary>
        /// Returns a fragment that lists each option as a select item whose value is option.Value
        /// and whose visible text is option.Text. The collection is enumerated when the fragment
        /// renders, not when it is created, so options added later still appear.
        /// </summary>
        private static RenderFragment OptionItems(IEnumerable<FieldOptionModel> options) => builder =>
        {
            foreach (var option in options)
            {
                builder.OpenComponent<MudSelectItem<string>>(0);
                builder.AddAttribute(1, "Value", option.Value);
                builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, option.Text)));
                builder.CloseComponent();
            }
        };

        /// <summary>
        /// Lists each size as a select item: the byte count is the value stored on selection and
        /// the text is the visible label.
        /// </summary>
        private static RenderFragment FileSizeItems((long Size, string Text)[] sizes) => builder =>
        {
            foreach (var (size, text) in sizes)
            {
                builder.OpenComponent<MudSelectItem<long>>(0);
                builder.AddAttribute(1, "Value", size);
                builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
                builder.CloseComponent();
            }
        };

        /// <summary>
        /// The table works on the same collection that the add and delete buttons change, so after
        /// a change the re-render shows the new rows directly. ReadOnly keeps rows from switching
        /// into the editing template when CanEdit is false. Both templates close over the row's own
        /// option object, so a delete or an edit touches exactly that object.
        /// </summary>
        private void BuildOptionsTable(RenderTreeBuilder builder, ICollection<FieldOptionModel> options)
        {
            builder.OpenComponent<MudTable<FieldOptionModel>>(0);
            builder.AddAttribute(1, "Items", options);
            builder.AddAttribute(2, "ReadOnly", !CanEdit);
            builder.AddAttribute(3, "ToolBarContent", (RenderFragment)(toolbar => BuildAddOptionButton(toolbar, options)));
            builder.AddAttribute(4, "HeaderContent", (RenderFragment)BuildOptionsHeader);
            builder.AddAttribute(5, "RowTemplate", (RenderFragment<FieldOptionModel>)(option => row => BuildOptionRow(row, options, option)));
            builder.AddAttribute(6, "RowEditingTemplate", (RenderFragment<FieldOptionModel>)(option => row => BuildOptionEditingRow(row, option)));
            builder.CloseComponent();
        }

        /// <summary>
        /// The add button appends a new option through AddOption; it is disabled rather than hidden
        /// when CanEdit is false.
        /// </summary>
        private void BuildAddOptionButton(RenderTreeBuilder builder, ICollection<FieldOptionModel> options)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "justify-center mud-text-align-center");
            builder.OpenComponent<MudButton>(2);
            builder.AddAttribute(3, "Variant", Variant.Filled);
            builder.AddAttribute(4, "Color", Color.Default);
            builder.AddAttribute(5, "StartIcon", Icons.Material.Filled.Add);
            builder.AddAttribute(6, "IconColor", Color.Surface);
            builder.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddOption(options)));
            builder.AddAttribute(8, "Disabled", !CanEdit);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(content => content.AddContent(0, (string)_localizer["Add Option"])));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// The localized text is copied into a local inside the loop, so each header cell's
        /// fragment shows its own title. The same keys are used unlocalized as DataLabel in the row
        /// cells.
        /// </summary>
        private void BuildOptionsHeader(RenderTreeBuilder builder)
        {
            foreach (var title in new[] { "Value", "Text", "Color", "Action" })
            {
                string text = _localizer[title];
                builder.OpenComponent<MudTh>(0);
                builder.AddAttribute(1, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Uses three sequence numbers from the given one, which is why rows call it in steps of
        /// ten.
        /// </summary>
        private static void AddCell(RenderTreeBuilder builder, int sequence, string dataLabel, RenderFragment content)
        {
            builder.OpenComponent<MudTd>(sequence);
            builder.AddAttribute(sequence + 1, "DataLabel", dataLabel);
            builder.AddAttribute(sequence + 2, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// Display row with three plain text cells and a delete button under a tooltip. The button
        /// removes this row's option from the same collection the table lists.
        /// </summary>
        private void BuildOptionRow(RenderTreeBuilder builder, ICollection<FieldOptionModel> options, FieldOptionModel option)
        {
            AddCell(builder, 0, "Value", content => content.AddContent(0, option.Value));
            AddCell(builder, 10, "Text", content => content.AddContent(0, option.Text));
            AddCell(builder, 20, "Color", content => content.AddContent(0, option.Color));
            AddCell(builder, 30, "Action", content =>
            {
                content.OpenComponent<MudTooltip>(0);
                content.AddAttribute(1, "Text", (string)_localizer["Delete Option"]);
                content.AddAttribute(2, "ChildContent", (RenderFragment)(tooltip =>
                {
                    tooltip.OpenComponent<MudIconButton>(0);
                    tooltip.AddAttribute(1, "Variant", Variant.Filled);
                    tooltip.AddAttribute(2, "Color", Color.Error);
                    tooltip.AddAttribute(3, "Icon", Icons.Material.Filled.Delete);
                    tooltip.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveOption(options, option)));
                    tooltip.AddAttribute(5, "Disabled", !CanEdit);
                    tooltip.AddAttribute(6, "ChildContent", (RenderFragment)(text => text.AddContent(0, (string)_localizer["Delete Option"])));
                    tooltip.CloseComponent();
                }));
                content.CloseComponent();
            });
        }

        /// <summary>
        /// Edits write straight into the option object. Only a change of Value calls NotifyChanged;
        /// Text and Color changes are stored without telling the form. Required marks an emptied
        /// value or text field as invalid.
        /// </summary>
        private void BuildOptionEditingRow(RenderTreeBuilder builder, FieldOptionModel option)
        {
            AddCell(builder, 0, "Value", content =>
            {
                content.OpenComponent<MudTextField<string>>(0);
                content.AddAttribute(1, "Required", true);
                content.AddAttribute(2, "Value", option.Value);
                content.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { option.Value = value; NotifyChanged(); }));
                content.CloseComponent();
            });
            AddCell(builder, 10, "Text", content =>
            {
                content.OpenComponent<MudTextField<string>>(0);
                content.AddAttribute(1, "Required", true);
                content.AddAttribute(2, "Value", option.Text);
                content.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<string>(this, value => option.Text = value));
                content.CloseComponent();
            });
            AddCell(builder, 20, "Color", content =>
            {
                content.OpenComponent<MudColorPicker>(0);
                content.AddAttribute(1, "Placeholder", (string)_localizer["Select a Color"]);
                content.AddAttribute(2, "ShowAlpha", false);
                content.AddAttribute(3, "Clearable", true);
                content.AddAttribute(4, "Text", option.Color);
                content.AddAttribute(5, "TextChanged", EventCallback.Factory.Create<string>(this, value => option.Color = value));
                content.CloseComponent();
            });
        }

        /// <summary>
        /// SelectedValues is bound by hand: the incoming sequence is copied into a new list with
        /// ToList before it is stored. The form is then notified, because no For expression is
        /// given.
        /// </summary>
        private void BuildDefaultValuesSelect(RenderTreeBuilder builder, SelectFieldModel selectField)
        {
            builder.OpenComponent<MudSelect<string>>(0);
            builder.AddAttribute(1, "ReadOnly", !CanEdit);
            builder.AddAttribute(2, "MultiSelection", selectField.SelectMultiple);
            builder.AddAttribute(3, "SelectedValues", selectField.DefaultValues);
            builder.AddAttribute(4, "SelectedValuesChanged", EventCallback.Factory.Create<IEnumerable<string>>(this, items => { selectField.DefaultValues = items.ToList(); NotifyChanged(); }));
            builder.AddAttribute(5, "Label", (string)_localizer["DefaultValue"]);
            builder.AddAttribute(6, "HelperText", (string)_localizer["Pick default values from options"]);
            builder.AddAttribute(7, "ChildContent", OptionItems(selectField.Options));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds a header toolbar with an add button, then a divider, then one list item per
        /// allowed MIME type, each with its own delete button. A C# foreach gives mimeType a fresh
        /// variable on each pass, so each delete button removes the type shown beside it.
        /// </summary>
        private void BuildMimeTypeList(RenderTreeBuilder builder, FileFieldModel fileField)
        {
            builder.OpenComponent<MudList<string>>(0);
            builder.AddAttribute(1, "Dense", true);
            builder.AddAttribute(3, "Class", "d-flex flex-column flex-grow-1 py-0");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(list =>
            {
                list.OpenComponent<MudToolBar>(0);
                list.AddAttribute(1, "Gutters", false);
                list.AddAttribute(2, "Dense", true);
                list.AddAttribute(3, "ChildContent", (RenderFragment)(toolbar =>
                {
                    toolbar.OpenComponent<MudText>(0);
                    toolbar.AddAttribute(1, "Typo", Typo.subtitle1);
                    toolbar.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, (string)_localizer["AllowedMimeTypes"])));
                    toolbar.CloseComponent();
                    toolbar.OpenComponent<MudSpacer>(3);
                    toolbar.CloseComponent();
                    toolbar.OpenComponent<MudButton>(4);
                    toolbar.AddAttribute(5, "Size", Size.Small);
                    toolbar.AddAttribute(6, "StartIcon", Icons.Material.Filled.Add);
                    toolbar.AddAttribute(7, "Variant", Variant.Filled);
                    toolbar.AddAttribute(8, "Color", Color.Primary);
                    toolbar.AddAttribute(9, "Disabled", !CanEdit);
                    toolbar.AddAttribute(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddMimeType(fileField.AllowedMimeTypes)));
                    toolbar.AddAttribute(11, "ChildContent", (RenderFragment)(text => text.AddContent(0, (string)_localizer["Add MimeType"])));
                    toolbar.CloseComponent();
                }));
                list.CloseComponent();
                list.OpenComponent<MudDivider>(4);
                list.CloseComponent();
                foreach (var mimeType in fileField.AllowedMimeTypes)
                {
                    list.OpenComponent<MudListItem<string>>(5);
                    list.AddAttribute(6, "Icon", Icons.Material.Filled.InsertDriveFile);
                    list.AddAttribute(7, "ChildContent", (RenderFragment)(listItem =>
                    {
                        listItem.AddContent(0, mimeType);
                        listItem.AddContent(1, " ");
                        listItem.OpenComponent<MudIconButton>(2);
                        listItem.AddAttribute(3, "Disabled", !CanEdit);
                        listItem.AddAttribute(4, "Size", Size.Small);
                        listItem.AddAttribute(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveMimeType(fileField.AllowedMimeTypes, mimeType)));
                        listItem.AddAttribute(6, "Icon", Icons.Material.Filled.Delete);
                        listItem.AddAttribute(7, "Color", Color.Error);
                        listItem.CloseComponent();
                    }));
                    list.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Appends the given option, or else a placeholder with Value and Text both filled in, so
        /// the required fields of the editing row start non-empty. The form is notified and the
        /// view re-rendered, so the table and the default-value choices list the new option at
        /// once.
        /// </summary>
        void AddOption(ICollection<FieldOptionModel> options, FieldOptionModel model = null)
        {
            if (model == null)
            {
                model = new FieldOptionModel
                {
                    Value = "Value",
                    Text = "Text"
                };
            }

            options.Add(model);
            NotifyChanged();
            StateHasChanged();
        }

        /// <summary>
        /// Removes the given option. If it is not there, Remove returns false and only the notify
        /// and the re-render happen. Defaults that named the removed option's value stay in
        /// DefaultValue or DefaultValues, since nothing here clears them.
        /// </summary>
        void RemoveOption(ICollection<FieldOptionModel> options, FieldOptionModel model)
        {
            options.Remove(model);
            NotifyChanged();
            StateHasChanged();
        }

        /// <summary>
        /// The identifier names the Model property of this component, so the EditContext marks that
        /// field modified and raises its field-changed event. With no cascaded form, the
        /// null-conditional makes this do nothing.
        /// </summary>
        private void NotifyChanged() => _editContext?.NotifyFieldChanged(FieldIdentifier.Create(() => Model));

        /// <summary>
        /// Waits for the dialog and appends its result only when the user confirmed. No check is
        /// made for duplicates, so the same type can be added twice. StateHasChanged is called here
        /// because the click handler has already returned by the time the dialog closes. The
        /// EditContext is not told of MIME type changes.
        /// </summary>
        private async void AddMimeType(ICollection<string> allowedMimeTypes)
        {
            var mimeType = await InvokeAddMimeTypeModal();
            if (mimeType != null)
            {
                allowedMimeTypes.Add(mimeType);
                StateHasChanged();
            }
        }

        /// <summary>
        /// Drops one entry equal to mimeType, so if the same type was added twice, one click
        /// removes one copy.
        /// </summary>
        void RemoveMimeType(ICollection<string> allowedMimeTypes, string mimeType)
        {
            allowedMimeTypes.Remove(mimeType);
            StateHasChanged();
        }

        /// <summary>
        /// Uses the runtime type name as the localizer key; for example, a TextFieldModel looks up
        /// the entry named TextFieldModel. A missing entry makes the localizer return the key
        /// itself.
        /// </summary>
        private string GetName()
        {
            return _localizer[Model.GetType().Name];
        }

        /// <summary>
        /// Shows AddMimeTypeModal with no parameters and waits for it to close. Backdrop clicks are
        /// turned off, so only the close button or the dialog's own actions end it. A confirmed
        /// result's Data is cast to string, so the dialog must return a string or null. A cancelled
        /// one yields null, which AddMimeType treats as nothing to add.
        /// </summary>
        public async Task<string> InvokeAddMimeTypeModal()
        {
            var parameters = new DialogParameters();

            var options = new DialogOptions()
            {
                CloseButton = true,
                MaxWidth = MaxWidth.ExtraLarge,
                FullWidth = true,
                BackdropClick = false
            };

            IDialogReference dialog = _dialogService.Show<AddMimeTypeModal>(_localizer["Add MimeType"], parameters, options);
            DialogResult result = await dialog.Result;

            if (!result.Canceled)
            {
                return (string)result.Data;
            }

            return null;
        }
    }
}
