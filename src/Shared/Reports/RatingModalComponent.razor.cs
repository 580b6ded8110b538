/*
 * Shows a MudBlazor dialog for editing a review's home and away ratings and its comment, with all
 * markup built in C# rather than a Razor template. BuildRenderTree fills the dialog's title,
 * content and action slots. The content wraps the fields in an EditForm validated by
 * FluentValidation, and a reference to that form is kept in _form. The Ok button sits outside the
 * form and submits it through FormId; a valid submit, or Enter in the comment field when the form
 * is valid, closes the dialog with the edited Model. Cancel dismisses the dialog without a result.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Blazored.FluentValidation;
using Microsoft.JSInterop;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Reporting.Models;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Core.Enums;
using System.Net.Http;
using Blazored.LocalStorage;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System;

namespace Welvevex.Matchreporting.Client.Shared.Reports
{
    public class RatingModalComponent : ComponentBase
    {
        private const string EditIcon = Icons.Material.Filled.Edit;

        /// <summary>
        /// The same instance that was passed in is edited in place and then handed back as the Ok
        /// result's data.
        /// </summary>
        [Parameter]
        public ReviewModel Model { get; set; }

        /// <summary>
        /// Supplied by the hosting dialog. Submit and Cancel dereference it, so the component must
        /// be opened as a dialog; otherwise either call throws a NullReferenceException.
        /// </summary>
        [CascadingParameter]
        private MudDialogInstance MudDialog { get; set; }

        /// <summary>
        /// Each of the three named MudDialog slots is filled by its own render method, so the
        /// title, form and buttons can change independently.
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
                title.AddAttribute(1, "Icon", EditIcon);
                title.AddAttribute(2, "Class", "mr-3");
                title.CloseComponent();
                title.AddContent(3, " ");
                title.AddContent(4, _localizer["Review answers"]);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// OnValidSubmit only fires after the EditContext passes validation, so Submit never runs
        /// on an invalid model through this path. The reference capture stores the form instance,
        /// which RenderActions and OnKeyDown_Enter both read.
        /// </summary>
        private void RenderContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditForm>(0);
            builder.AddAttribute(1, "Model", Model);
            builder.AddAttribute(2, "id", FormId);
            builder.AddAttribute(3, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
            // The EditContext argument is ignored here; RenderFields reads Model directly.
            builder.AddAttribute(4, "ChildContent", (RenderFragment<EditContext>)(context => RenderFields));
            builder.AddComponentReferenceCapture(5, form => _form = (EditForm)form);
            builder.CloseComponent();
        }

        private void RenderFields(RenderTreeBuilder builder)
        {
            // Placed inside the form, this attaches FluentValidation to the form's cascading
            // EditContext, so both Validate() calls and OnValidSubmit use those rules.
            builder.OpenComponent<FluentValidationValidator>(0);
            builder.CloseComponent();

            builder.OpenComponent<MudField>(1);
            builder.AddAttribute(2, "Label", _localizer["Home"]);
            // The setter writes straight into Model.Rating, which is why RatingComponent passes a
            // copy: a cancelled dialog leaves its review as it was. Model.Rating must be non-null
            // before render.
            builder.AddAttribute(3, "ChildContent", RatingOptions(_localizer["H"], Model.Rating.HomeTeam, value => Model.Rating.HomeTeam = value));
            builder.CloseComponent();

            builder.OpenComponent<MudField>(4);
            builder.AddAttribute(5, "Label", _localizer["Away"]);
            builder.AddAttribute(6, "ChildContent", RatingOptions(_localizer["A"], Model.Rating.AwayTeam, value => Model.Rating.AwayTeam = value));
            builder.CloseComponent();

            // The comment is bound by hand through Value and ValueChanged. OnKeyDown lets Enter
            // submit straight from this field.
            builder.OpenComponent<MudTextField<string>>(7);
            builder.AddAttribute(8, "Label", _localizer["Comment"]);
            builder.AddAttribute(9, "Variant", Variant.Text);
            builder.AddAttribute(10, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown_Enter));
            builder.AddAttribute(11, "Value", Model.Comment);
            builder.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.Comment = value));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds a radio group bound to one side's score, with selected as its current value and
        /// setSelected receiving the user's choice. For example, clicking the home group's "H+"
        /// option passes RatingScore.Positive to setSelected, which sets Model.Rating.HomeTeam.
        /// </summary>
        private RenderFragment RatingOptions(string side, RatingScore? selected, Action<RatingScore?> setSelected) => builder =>
        {
            builder.OpenComponent<MudRadioGroup<RatingScore?>>(0);
            builder.AddAttribute(1, "Value", selected);
            builder.AddAttribute(2, "ValueChanged", EventCallback.Factory.Create<RatingScore?>(this, setSelected));
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(options =>
            {
                RenderOption(options, RatingScore.Positive, Color.Success, side, "+");
                RenderOption(options, RatingScore.Neutral, Color.Info, side, "~");
                RenderOption(options, RatingScore.Negative, Color.Error, side, "-");
                RenderOption(options, RatingScore.NegativeAdditional, Color.Error, side, "-(+A)");
                // Choosing this option sets the side's score back to null. It has no colour and no
                // mark, so its label is just the localized "None".
                RenderOption(options, null, null, _localizer["None"], null);
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// The label is text followed by mark, if there is one; for example, side "A" with mark
        /// "-(+A)" reads "A-(+A)". When color is null, sequence number 2 is skipped, which the
        /// render tree allows.
        /// </summary>
        private static void RenderOption(RenderTreeBuilder builder, RatingScore? option, Color? color, string text, string mark)
        {
            builder.OpenComponent<MudRadio<RatingScore?>>(0);
            builder.AddAttribute(1, "Value", option);
            if (color.HasValue)
            {
                builder.AddAttribute(2, "Color", color.Value);
            }
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(label =>
            {
                label.AddContent(0, text);
                if (mark != null)
                {
                    label.AddContent(1, mark);
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Cancel only dismisses the dialog; it never validates or touches Model.
        /// </summary>
        private void RenderActions(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, _localizer["Cancel"])));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(3);
            builder.AddAttribute(4, "Variant", Variant.Filled);
            builder.AddAttribute(5, "Color", Color.Primary);
            builder.AddAttribute(6, "ButtonType", ButtonType.Submit);
            // _form is only set by the reference capture after the first render, so on that render
            // this is null and the button starts disabled; OnAfterRender re-renders once, and then it
            // tracks validity as the dialog re-renders.
            builder.AddAttribute(7, "Disabled", _form?.EditContext.Validate() != true);
            // The button is rendered in the DialogActions slot, outside the form element, so the
            // HTML form attribute matched against FormId is what lets its click submit the
            // EditForm.
            builder.AddAttribute(8, "form", FormId);
            builder.AddAttribute(9, "Class", "px-10");
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(0, _localizer["Ok"])));
            builder.CloseComponent();
        }

        /// <summary>
        /// The first render only captured _form, so the Ok state is drawn again from a model that may
        /// already be valid, such as a saved review opened again.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                StateHasChanged();
            }
        }

        /// <summary>
        /// Returns the edited Model itself as the dialog's Ok data.
        /// </summary>
        private void Submit()
        {
            MudDialog.Close(DialogResult.Ok(Model));
        }

        private void Cancel() => MudDialog.Cancel();

        /// <summary>
        /// Only Enter does anything, compared without regard to case. This path bypasses
        /// OnValidSubmit, so it validates first; while _form is still null the ?? false makes the
        /// key press do nothing.
        /// </summary>
        private void OnKeyDown_Enter(KeyboardEventArgs args)
        {
            if (args.Key.Equals("Enter", StringComparison.InvariantCultureIgnoreCase))
            {
                if (_form?.EditContext.Validate() ?? false)
                {
                    Submit();
                }
            }
        }

        [Inject]
        private IStringLocalizer<RatingModalComponent> _localizer { get; set; }

        [Inject]
        private PageHistoryManager _pageHistory { get; set; }

        [Inject]
        private IJSRuntime _jsRuntime { get; set; }

        [Inject]
        private ILocalStorageService _localStorage { get; set; }

        [Inject]
        private ClientPreferenceManager _clientPreferenceManager { get; set; }

        [Inject]
        private HttpClient _httpClient { get; set; }

        [Inject]
        private IDialogService _dialogService { get; set; }

        [Inject]
        private ISnackbar _snackBar { get; set; }

        [Inject]
        private IAuthorizationService _authorizationService { get; set; }

        [Inject]
        private NavigationManager _navigationManager { get; set; }

        [Inject]
        private IFileStorageManager _fileManager { get; set; }

        [Inject]
        private IMediator _mediator { get; set; }

        /// <summary>
        /// A new GUID for each instance keeps the form id, and so the Ok button's form link,
        /// distinct when more than one dialog is open.
        /// </summary>
        private string FormId = Guid.NewGuid().ToString();
        /// <summary>
        /// Set by the reference capture in RenderContent and null until the first render completes.
        /// </summary>
        private EditForm _form;
    }
}
