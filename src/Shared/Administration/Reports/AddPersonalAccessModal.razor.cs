 /*
  * A MudBlazor dialog, built in code through BuildRenderTree, that edits a
  * GiveAccessToPersonCommand with a person id, a description and an access level, checked by
  * FluentValidation inside an EditForm. OnInitialized wraps the Model in an EditContext and
  * re-runs validation whenever a field changes. The result sets _isValid, which enables or
  * disables the Confirm button. Confirm sits in the dialog's action area, outside the form, and is
  * tied to it through the shared FormId. A valid submit closes the dialog with the Model as its
  * data, and Cancel closes it without one.
  */
 using System.Linq.Expressions;
using Blazored.FluentValidation;
using Blazored.LocalStorage;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Administration.Reports.Commands;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Core.Enums;

namespace Welvevex.Matchreporting.Client.Shared.Administration.Reports;

public class AddPersonalAccessModal : ComponentBase
{
   /// <summary>
   /// Stays null until OnInitialized, so Validate, which dereferences it with !, must not run
   /// before then.
   /// </summary>
   private EditContext? _context;
   /// <summary>
   /// Stays false until the first Validate, so Confirm starts disabled.
   /// </summary>
   private bool _isValid;

   /// <summary>
   ///     Cascading Parameter for MudDialog Service.
   /// </summary>
   [CascadingParameter]
   private MudDialogInstance MudDialog { get; set; } = default!;

   /// <summary>
   ///     Model that needs to be updated.
   /// </summary>
   [Parameter]
   public GiveAccessToPersonCommand Model { get; set; } = new();

   [Inject]
   private IStringLocalizer<AddPersonalAccessModal> _localizer { get; set; } = default!;

   [Inject]
   private PageHistoryManager _pageHistory { get; set; } = default!;

   [Inject]
   private IJSRuntime _jsRuntime { get; set; } = default!;

   [Inject]
   private ILocalStorageService _localStorage { get; set; } = default!;

   [Inject]
   private ClientPreferenceManager _clientPreferenceManager { get; set; } = default!;

   [Inject]
   private HttpClient _httpClient { get; set; } = default!;

   [Inject]
   private IDialogService _dialogService { get; set; } = default!;

   [Inject]
   private ISnackbar _snackBar { get; set; } = default!;

   [Inject]
   private IAuthorizationService _authorizationService { get; set; } = default!;

   [Inject]
   private NavigationManager _navigationManager { get; set; } = default!;

   [Inject]
   private IFileStorageManager _fileManager { get; set; } = default!;

   [Inject]
   private IMediator _mediator { get; set; } = default!;

   /// <summary>
   /// A fresh GUID for each dialog instance, used both as the form's id and as the submit button's
   /// form attribute, so two open dialogs never share a form id.
   /// </summary>
   private string? FormId = Guid.NewGuid().ToString();

   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenComponent<MudBlazor.MudDialog>(0);
      // The form goes into the dialog body and the buttons go into its action slot, which is why
      // the buttons cannot be nested inside the EditForm.
      builder.AddAttribute(1, "DialogContent", new RenderFragment(RenderContent));
      builder.AddAttribute(2, "DialogActions", new RenderFragment(RenderActions));
      builder.CloseComponent();
   }

   private void RenderContent(RenderTreeBuilder builder)
   {
      builder.OpenComponent<EditForm>(0);
      builder.AddAttribute(1, "EditContext", _context);
      builder.AddAttribute(2, "id", FormId);
      // Submit runs only when the EditContext validates without messages. An invalid submit does
      // nothing here.
      builder.AddAttribute(3, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
      // The EditContext argument is ignored because every field reads and writes Model directly.
      builder.AddAttribute(4, "ChildContent", new RenderFragment<EditContext>(_ => RenderFields));
      builder.CloseComponent();
   }

   private void RenderFields(RenderTreeBuilder builder)
   {
      // Takes the cascaded EditContext from the EditForm, so _context.Validate applies the model's
      // FluentValidation rules and not only data annotations.
      builder.OpenComponent<FluentValidationValidator>(0);
      builder.CloseComponent();
      builder.OpenComponent<MudGrid>(1);
      builder.AddAttribute(2, "ChildContent", new RenderFragment(gridBuilder =>
      {
         gridBuilder.AddContent(0, GridItem(RenderPersonField));
         gridBuilder.AddContent(1, GridItem(RenderDescriptionField));
         gridBuilder.AddContent(2, GridItem(RenderAccessField));
      }));
      builder.CloseComponent();
   }

   /// <summary>
   /// Wraps a field in a full-width grid cell (xs = 12), so the three fields stack vertically.
   /// </summary>
   private static RenderFragment GridItem(RenderFragment content) => builder =>
   {
      builder.OpenComponent<MudItem>(0);
      builder.AddAttribute(1, "xs", 12);
      builder.AddAttribute(2, "ChildContent", content);
      builder.CloseComponent();
   };

   private void RenderPersonField(RenderTreeBuilder builder)
   {
      builder.OpenComponent<MudNumericField<int>>(0);
      // The For expression ties this input to Model.PersonId, so validation messages for that
      // property appear under it.
      builder.AddAttribute(1, "For", (Expression<Func<int>>)(() => Model.PersonId));
      builder.AddAttribute(2, "Label", _localizer["Person"].Value);
      builder.AddAttribute(3, "Value", Model.PersonId);
      // Writes the typed value straight back into the Model that the EditContext wraps.
      builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<int>(this, value => Model.PersonId = value));
      builder.CloseComponent();
   }

   private void RenderDescriptionField(RenderTreeBuilder builder)
   {
      builder.OpenComponent<MudTextField<string>>(0);
      builder.AddAttribute(1, "For", (Expression<Func<string>>)(() => Model.Description));
      builder.AddAttribute(2, "Label", _localizer["Description"].Value);
      builder.AddAttribute(3, "Value", Model.Description);
      builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.Description = value));
      builder.CloseComponent();
   }

   private void RenderAccessField(RenderTreeBuilder builder)
   {
      builder.OpenComponent<MudSelect<AccessPolicy>>(0);
      builder.AddAttribute(1, "For", (Expression<Func<AccessPolicy>>)(() => Model.Access));
      builder.AddAttribute(2, "Label", _localizer["Access"].Value);
      builder.AddAttribute(3, "Value", Model.Access);
      builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<AccessPolicy>(this, value => Model.Access = value));
      builder.AddAttribute(5, "ChildContent", new RenderFragment(RenderAccessOptions));
      builder.CloseComponent();
   }

   private void RenderAccessOptions(RenderTreeBuilder builder)
   {
      // Lists the options in a fixed order from Admin down to None. Each label is localized by the
      // enum name, for example AccessPolicy.Read looks up the key "Read".
      foreach (var access in new[] { AccessPolicy.Admin, AccessPolicy.Write, AccessPolicy.Read, AccessPolicy.None })
      {
         builder.OpenComponent<MudSelectItem<AccessPolicy>>(0);
         builder.AddAttribute(1, "Value", access);
         builder.AddAttribute(2, "ChildContent", new RenderFragment(itemBuilder => itemBuilder.AddContent(0, _localizer[access.ToString()].Value)));
         builder.CloseComponent();
      }
   }

   private void RenderActions(RenderTreeBuilder builder)
   {
      builder.OpenComponent<MudButton>(0);
      builder.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
      builder.AddAttribute(2, "ChildContent", new RenderFragment(textBuilder => textBuilder.AddContent(0, _localizer["Cancel"].Value)));
      builder.CloseComponent();

      builder.OpenComponent<MudButton>(3);
      builder.AddAttribute(4, "Color", Color.Success);
      builder.AddAttribute(5, "Variant", Variant.Filled);
      // Re-evaluated on each render, so a StateHasChanged after Validate is needed to update it.
      builder.AddAttribute(6, "Disabled", !_isValid);
      builder.AddAttribute(7, "ButtonType", ButtonType.Submit);
      // Because of this HTML form attribute, the button submits the EditForm whose id equals
      // FormId even though it renders outside that form.
      builder.AddAttribute(8, "form", FormId);
      builder.AddAttribute(9, "ChildContent", new RenderFragment(textBuilder => textBuilder.AddContent(0, _localizer["Confirm"].Value)));
      builder.CloseComponent();
   }

   protected override void OnInitialized()
   {
      // The context has to exist before the first Validate and before the handler is attached.
      _context = new EditContext(Model);
      Validate();
      // Every field change re-validates the whole model, which keeps the Confirm state in step
      // with the input.
      _context.OnFieldChanged += (sender, args) => { Validate(); };
   }

   /// <summary>
   /// The validator attaches to the EditContext while the form first renders, so the up-front
   /// validation in OnInitialized finds no rules; this one sets the Confirm state and messages.
   /// </summary>
   protected override void OnAfterRender(bool firstRender)
   {
      // Runs once, after the validator has attached. Later updates come from the field-changed
      // handler.
      if (firstRender)
      {
         Validate();
      }
   }

   private void Validate()
   {
      // EditContext.Validate returns true only when no validation messages remain.
      _isValid = _context!.Validate();
      // Forces a re-render so the Confirm button's Disabled attribute reflects the new result.
      StateHasChanged();
   }

   private void Submit()
   {
      // The caller receives the edited Model as the data of an Ok result.
      MudDialog.Close(DialogResult.Ok(Model));
   }

   private void Cancel()
   {
      // Produces a cancelled result, so the caller gets no Model.
      MudDialog.Cancel();
   }
}
