/*
 * A dialog lets the user build a time offset from days, hours and minutes and returns it as a
 * TimeSpan in the dialog result. BuildRenderTree wraps a MudDialog around three fragments: title,
 * content and actions. The numeric fields write straight into the day, hour and minute fields
 * through their ValueChanged callbacks. Each render rebuilds the offset from those fields and
 * shows it applied to BasePreviewDate. Submit closes the dialog with that offset and Cancel
 * dismisses it. When AllowNegativeOffset is true, a checkbox lets the user flip the sign of the
 * whole offset.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Microsoft.JSInterop;
using MediatR;
using Blazored.LocalStorage;
using System.Net.Http;

namespace Welvevex.Matchreporting.Client.Shared.Dialogs.Pickers
{
    public class TimeOffsetPicker : ComponentBase
    {
        /// <summary>
        /// Both Cancel and Submit act through this cascaded instance, so the component only works
        /// when it is shown through the MudBlazor dialog service.
        /// </summary>
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }
        [Inject] private IStringLocalizer<TimeOffsetPicker> _localizer { get; set; }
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
        /// The checkbox callback is the only thing that changes this flag.
        /// </summary>
        private bool _futureOffset = true;

        /// <summary>
        /// This date is used only for the preview and never goes into the returned offset. The
        /// default is read when the component is created, unless the caller passes a value.
        /// </summary>
        [Parameter]
        public DateTime BasePreviewDate { get; set; } = DateTime.UtcNow;

        [Parameter]
        public bool AllowNegativeOffset { get; set; } = false;

        /// <summary>
        /// The parts start at zero, so submitting without editing returns TimeSpan.Zero.
        /// </summary>
        private int _days;
        private int _hours;
        private int _minutes;
        /// <summary>
        /// The same sign is applied to every part, and the fields have a minimum of 0, so the sign
        /// comes only from the checkbox. The TimeSpan constructor normalises the parts. For
        /// example, 1 day, 2 hours and 30 minutes in the past gives minus 1.02:30:00, and a noon
        /// base previews as 09:30 on the previous day.
        /// </summary>
        private TimeSpan _model => new TimeSpan(
            _days * _offsetModifier,
            _hours * _offsetModifier,
            _minutes * _offsetModifier,
            0);

        /// <summary>
        /// This is -1 only after the user unticks the checkbox. That box is rendered only when
        /// AllowNegativeOffset is true, so otherwise the offset always stays in the future.
        /// </summary>
        private int _offsetModifier => _futureOffset ? 1 : -1;
        /// <summary>
        /// DateTime.Add throws if the result falls outside the DateTime range. With every field
        /// capped at a hundred years that can happen only with a base date near MinValue or
        /// MaxValue, and the throw occurs during rendering.
        /// </summary>
        private DateTime _computedPreviewDate => BasePreviewDate.Add(_model);

        private void Cancel() => MudDialog.Cancel();
        /// <summary>
        /// The offset is boxed as the result data, so the caller reads it back by casting Data to
        /// TimeSpan.
        /// </summary>
        private void Submit() => MudDialog.Close(DialogResult.Ok(_model));

        /// <summary>
        /// Each fragment runs with its own builder, which is why every Render method restarts its
        /// sequence numbers at 0.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "TitleContent", (RenderFragment)RenderTitle);
            builder.AddAttribute(2, "DialogContent", (RenderFragment)RenderContent);
            builder.AddAttribute(3, "DialogActions", (RenderFragment)RenderActions);
            builder.CloseComponent();
        }

        private void RenderTitle(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "Typo", Typo.h6);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudIcon>(0);
                title.AddAttribute(1, "Icon", Icons.Material.Filled.Bolt);
                title.AddAttribute(2, "Class", "mr-3 mb-n1");
                title.CloseComponent();
                title.AddContent(3, (string)_localizer["Select a time offset"]);
            }));
            builder.CloseComponent();
        }

        private void RenderContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
            {
                if (AllowNegativeOffset)
                {
                    grid.OpenComponent<MudItem>(0);
                    grid.AddAttribute(1, "xs", 3);
                    grid.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudCheckBox<bool>>(0);
                        // The label follows the flag, so a ticked box reads as a future offset and
                        // an unticked one as a past offset.
                        item.AddAttribute(1, "Label", (string)(_futureOffset ? _localizer["future offset"] : _localizer["past offset"]));
                        item.AddAttribute(2, "Value", _futureOffset);
                        // A callback created with this as receiver re-renders the component after
                        // the handler runs, so the label and the preview update at once.
                        item.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _futureOffset = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }

                // Sequences 3, 4 and 5 fall between the checkbox item (0 to 2) and the preview
                // item (6 to 8). This keeps the order stable whether or not the checkbox is
                // rendered. Each field allows up to a hundred years.
                RenderOffsetField(grid, 3, _localizer["days"], _days, value => _days = value, 36500);
                RenderOffsetField(grid, 4, _localizer["hours"], _hours, value => _hours = value, 36500 * 24);
                RenderOffsetField(grid, 5, _localizer["minutes"], _minutes, value => _minutes = value, 36500 * 24 * 60);

                // The preview spans the full row of 12. The checkbox and the three fields are each
                // 3 wide, so together they fill one row when the checkbox is shown.
                grid.OpenComponent<MudItem>(6);
                grid.AddAttribute(7, "xs", 12);
                grid.AddAttribute(8, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudField>(0);
                    item.AddAttribute(1, "Label", (string)_localizer["preview"]);
                    item.AddAttribute(2, "HelperText", (string)_localizer["shows date with offset"]);
                    item.AddAttribute(3, "ChildContent", (RenderFragment)(field =>
                    {
                        // ToLocalTime treats an Unspecified kind as UTC and leaves a Local kind
                        // unchanged, so what the preview shows depends on the Kind of the base
                        // date.
                        field.AddContent(0, BasePreviewDate.ToLocalTime());
                        field.AddMarkupContent(1, " => ");
                        // This recomputes on every render, so it always matches what Submit would
                        // return.
                        field.AddContent(2, _computedPreviewDate.ToLocalTime());
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The value is passed in as a snapshot for display, and setValue writes the edited number
        /// back into the matching field.
        /// </summary>
        private void RenderOffsetField(RenderTreeBuilder builder, int sequence, string label, int value, Action<int> setValue, int max)
        {
            // Each call gets its own region, so the inner sequence numbers 0 to 7 restart per
            // field. Without the region, the three fields would share the same sequence numbers
            // and the diff would mix them up.
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudItem>(0);
            builder.AddAttribute(1, "xs", 3);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudNumericField<int>>(0);
                item.AddAttribute(1, "Label", label);
                item.AddAttribute(2, "Variant", Variant.Text);
                item.AddAttribute(3, "Step", 1);
                // A zero floor keeps each part non-negative, so a negative offset can only come
                // from the sign flag.
                item.AddAttribute(4, "Min", 0);
                item.AddAttribute(5, "Value", value);
                // Wrapping setValue with this as receiver makes the component re-render after each
                // edit, which refreshes the preview.
                item.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<int>(this, setValue));
                // The cap keeps the offset, and the preview date, within the range TimeSpan and
                // DateTime can hold.
                item.AddAttribute(7, "Max", max);
                item.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void RenderActions(RenderTreeBuilder builder)
        {
            // Both buttons share one builder, so their sequence numbers run on from 0 to 10
            // without restarting.
            builder.OpenComponent<MudButton>(0);
            builder.AddAttribute(1, "DropShadow", false);
            builder.AddAttribute(2, "Variant", Variant.Filled);
            builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(button => button.AddContent(0, (string)_localizer["Cancel"])));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(5);
            builder.AddAttribute(6, "DropShadow", false);
            builder.AddAttribute(7, "Variant", Variant.Filled);
            builder.AddAttribute(8, "Color", Color.Success);
            // Only this button returns a value. Closing the dialog any other way goes through
            // Cancel or the dialog's own dismissal.
            builder.AddAttribute(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(button => button.AddContent(0, (string)_localizer["Select"])));
            builder.CloseComponent();
        }
    }
}
