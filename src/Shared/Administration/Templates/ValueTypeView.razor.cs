/*
 * Renders an editor for one value, picking a MudBlazor input from both the Type parameter and the
 * runtime type of Model. Values are not stored here: each edit goes up through ModelChanged, and
 * the input shows it again only once the parent passes it back as Model. A list becomes a toolbar
 * with an Add button plus one nested ValueTypeView per entry, rendered with InnerType. Nested
 * edits, additions and removals change the list in place and then report the whole list. If Type
 * and the runtime type of Model disagree, nothing is rendered.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Microsoft.JSInterop;
using Blazored.LocalStorage;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using System.Net.Http;
using MudBlazor;
using Microsoft.AspNetCore.Authorization;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using MediatR;
using Welvevex.Matchreporting.Client.Models.Enums;
using Welvevex.Matchreporting.Client.Extensions;
using System.Collections;
using System;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Welvevex.Matchreporting.Client.Shared.Administration.Templates
{
    /// <summary>
    /// Markup is built in code rather than in a template, so each builder call carries a fixed
    /// sequence number that the renderer uses to match frames between renders.
    /// </summary>
    public class ValueTypeView : ComponentBase
    {
        /// <summary>
        /// Branches are tried in order, and each needs both the Type value and a matching boxed
        /// type. For example, Type Integer with a boxed long 5 matches no branch, so the component
        /// renders nothing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A null Model fails the string pattern, so a null string value renders no field at
            // all.
            if (Type == ObjectValueType.String && Model is string stringModel)
            {
                // Each branch uses its own range of sequence numbers (0 to 4 here, 5 to 9 for
                // integers), so a change of Type between renders shows up to the diff as different
                // frames.
                builder.OpenComponent<MudTextField<string>>(0);
                builder.AddAttribute(1, "Label", (string)_localizer["Value"]);
                builder.AddAttribute(2, "Value", stringModel);
                // The field shows Model, not a local copy, so typed text persists only when the
                // parent feeds the reported value back in.
                builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<string>(this, value => OnValueChanged(value)));
                builder.AddAttribute(4, "For", (Expression<Func<string>>)(() => stringModel));
                builder.CloseComponent();
                return;
            }

            if (Type == ObjectValueType.Integer && Model is int intModel)
            {
                // Only a boxed int reaches this branch; a boxed decimal or long falls through to
                // the later checks.
                builder.OpenComponent<MudNumericField<int>>(5);
                builder.AddAttribute(6, "Label", (string)_localizer["Value"]);
                builder.AddAttribute(7, "Value", intModel);
                builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<int>(this, value => OnValueChanged(value)));
                builder.AddAttribute(9, "For", (Expression<Func<int>>)(() => intModel));
                builder.CloseComponent();
                return;
            }

            if (Type == ObjectValueType.Decimal && Model is decimal decimalModel)
            {
                builder.OpenComponent<MudNumericField<decimal>>(10);
                builder.AddAttribute(11, "Label", (string)_localizer["Value"]);
                builder.AddAttribute(12, "Value", decimalModel);
                builder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => OnValueChanged(value)));
                builder.AddAttribute(14, "For", (Expression<Func<decimal>>)(() => decimalModel));
                builder.CloseComponent();
                return;
            }

            if (Type == ObjectValueType.Date && Model is DateTime dateModel)
            {
                // The picker works with a nullable date, so the DateTime is lifted. A cleared
                // picker reports null, and a null Model matches no branch on the next render.
                builder.OpenComponent<MudDatePicker>(15);
                builder.AddAttribute(16, "Label", (string)_localizer["Value"]);
                builder.AddAttribute(17, "Date", (DateTime?)dateModel);
                builder.AddAttribute(18, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => OnValueChanged(value)));
                builder.AddAttribute(19, "For", (Expression<Func<DateTime?>>)(() => dateModel));
                builder.CloseComponent();
                return;
            }

            if (Type == ObjectValueType.Time && Model is TimeSpan timespanModel)
            {
                // This works like the date branch, with a nullable TimeSpan; reporting null
                // likewise leaves no branch to render.
                builder.OpenComponent<MudTimePicker>(20);
                builder.AddAttribute(21, "Label", (string)_localizer["Value"]);
                builder.AddAttribute(22, "Time", (TimeSpan?)timespanModel);
                builder.AddAttribute(23, "TimeChanged", EventCallback.Factory.Create<TimeSpan?>(this, value => OnValueChanged(value)));
                builder.AddAttribute(24, "For", (Expression<Func<TimeSpan?>>)(() => timespanModel));
                builder.CloseComponent();
                return;
            }

            if (Type == ObjectValueType.Bool && Model is bool boolModel)
            {
                // The checkbox reports each toggle at once through OnValueChanged.
                builder.OpenComponent<MudCheckBox<bool>>(25);
                builder.AddAttribute(26, "Label", (string)_localizer["Value"]);
                builder.AddAttribute(27, "Value", boolModel);
                builder.AddAttribute(28, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => OnValueChanged(value)));
                builder.AddAttribute(29, "For", (Expression<Func<bool>>)(() => boolModel));
                builder.CloseComponent();
                return;
            }

            // Any IList qualifies, and its entries are edited in place. Add and RemoveAt need a
            // resizable list; on a fixed-size one such as an array they throw
            // NotSupportedException.
            if (Type == ObjectValueType.List && Model is IList listModel)
            {
                builder.OpenComponent<MudList<object>>(30);
                builder.AddAttribute(31, "Dense", true);
                builder.AddAttribute(32, "Gutters", false);
                // The fragment runs when MudList renders its content, using the listModel captured
                // from this render.
                builder.AddAttribute(33, "ChildContent", (RenderFragment)(listBuilder =>
                {
                    listBuilder.OpenComponent<MudToolBar>(34);
                    listBuilder.AddAttribute(35, "ChildContent", (RenderFragment)(toolBarBuilder =>
                    {
                        toolBarBuilder.OpenComponent<MudText>(36);
                        toolBarBuilder.AddAttribute(37, "Typo", Typo.subtitle1);
                        toolBarBuilder.AddAttribute(38, "ChildContent", (RenderFragment)(textBuilder =>
                        {
                            textBuilder.AddContent(39, (string)_localizer["Values"]);
                        }));
                        toolBarBuilder.CloseComponent();
                        // These whitespace strings only space out the toolbar's children in the
                        // markup.
                        toolBarBuilder.AddMarkupContent(40, "\r\n            ");
                        toolBarBuilder.OpenComponent<MudSpacer>(41);
                        toolBarBuilder.CloseComponent();
                        toolBarBuilder.AddMarkupContent(42, "\r\n            ");
                        toolBarBuilder.OpenComponent<MudButton>(43);
                        // CanEdit gates the Add and Delete buttons; they are the only controls
                        // here that read it.
                        toolBarBuilder.AddAttribute(44, "Disabled", !CanEdit);
                        toolBarBuilder.AddAttribute(45, "Size", Size.Small);
                        toolBarBuilder.AddAttribute(46, "StartIcon", Icons.Material.Filled.Add);
                        // A click appends a default entry and reports the list, which re-renders
                        // with one more row.
                        toolBarBuilder.AddAttribute(47, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddListItem(listModel)));
                        toolBarBuilder.AddAttribute(48, "ChildContent", (RenderFragment)(buttonBuilder =>
                        {
                            buttonBuilder.AddContent(49, (string)_localizer["Add"]);
                        }));
                        toolBarBuilder.CloseComponent();
                    }));
                    listBuilder.CloseComponent();
                    listBuilder.AddMarkupContent(50, "\r\n        ");
                    listBuilder.OpenComponent<MudDivider>(51);
                    listBuilder.CloseComponent();
                    // The counter follows enumeration order, which for an IList matches the
                    // indexes used by RemoveAt and the indexer.
                    var index = 0;
                    foreach (var item in listModel)
                    {
                        // Each entry keeps its own position, so equal values are told apart.
                        var itemIndex = index++;
                        listBuilder.OpenComponent<MudListItem<object>>(52);
                        listBuilder.AddAttribute(53, "ChildContent", (RenderFragment)(itemBuilder =>
                        {
                            itemBuilder.OpenElement(54, "div");
                            itemBuilder.AddAttribute(55, "class", "d-flex flex-row");
                            // Each entry is edited by a nested ValueTypeView whose Type is this
                            // view's InnerType. Its own InnerType is not passed, so it keeps the
                            // enum's default.
                            itemBuilder.OpenComponent<ValueTypeView>(56);
                            itemBuilder.AddAttribute(57, "CanEdit", CanEdit);
                            itemBuilder.AddAttribute(58, "Model", item);
                            // The callback captures the entry's position from the moment of
                            // rendering; every change re-renders the list, so the position stays
                            // current.
                            itemBuilder.AddAttribute(59, "ModelChanged", EventCallback.Factory.Create<object>(this, value => OnInnerValueChanged(listModel, itemIndex, value)));
                            itemBuilder.AddAttribute(60, "Type", InnerType);
                            itemBuilder.CloseComponent();
                            // A plain space separates the entry editor from its delete button.
                            itemBuilder.AddContent(61, " ");
                            itemBuilder.OpenComponent<MudIconButton>(62);
                            itemBuilder.AddAttribute(63, "Color", Color.Error);
                            itemBuilder.AddAttribute(64, "Disabled", !CanEdit);
                            itemBuilder.AddAttribute(65, "Icon", Icons.Material.Filled.Delete);
                            // Removes the clicked row by its position and reports the list, as
                            // adding and editing do.
                            itemBuilder.AddAttribute(66, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { listModel.RemoveAt(itemIndex); OnValueChanged(listModel); }));
                            itemBuilder.CloseComponent();
                            itemBuilder.CloseElement();
                        }));
                        listBuilder.CloseComponent();
                    }
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// This holds the boxed value being edited; its runtime type must match Type for anything
        /// to render.
        /// </summary>
        [Parameter]
        public object Model { get; set; }
        /// <summary>
        /// Every edit path ends in this callback, with the new value or the mutated list.
        /// </summary>
        [Parameter]
        public EventCallback<object> ModelChanged { get; set; }
        /// <summary>
        /// This selects the editor; it works together with the runtime type of Model.
        /// </summary>
        [Parameter]
        public ObjectValueType Type { get; set; }
        /// <summary>
        /// This is only read for lists: it sets the entries' editor type and the kind of value Add
        /// creates.
        /// </summary>
        [Parameter]
        public ObjectValueType InnerType { get; set; }
        /// <summary>
        /// Scalar editors ignore this flag, so it only locks list additions and removals.
        /// </summary>
        [Parameter]
        public bool CanEdit { get; set; }

        /// <summary>
        /// This forwards the value to the parent without touching Model; the parent decides whether
        /// to re-render with it.
        /// </summary>
        public void OnValueChanged(object value)
        {
            ModelChanged.InvokeAsync(value);
        }
        /// <summary>
        /// The index comes from the last render's enumeration, so it must still be below the list's
        /// Count when the callback fires.
        /// </summary>
        public void OnInnerValueChanged(IList list, int index, object value)
        {
            // The entry is replaced at its position, so with equal values (for example two boxed
            // 5s) the edited one changes. The list is then reported to the parent.
            list[index] = value;
            OnValueChanged(list);
        }

        /// <summary>
        /// This appends the value from InnerType.CreateDefault(), then reports the same list
        /// instance to the parent.
        /// </summary>
        public void AddListItem(IList list)
        {
            list.Add(InnerType.CreateDefault());
            OnValueChanged(list);
        }

        #region Dependency Injections
        /// <summary>
        /// This supplies the "Value", "Values" and "Add" texts used as labels and button captions
        /// above.
        /// </summary>
        [Inject] private IStringLocalizer<ValueTypeView> _localizer { get; set; }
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
        #endregion
    }
}
