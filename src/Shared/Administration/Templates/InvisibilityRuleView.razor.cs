/*
 * Renders the editor for one invisibility rule of a question. It has a multi-select of the
 * question's fields, whose chosen ids are the fields the rule hides, and an "Invisible when" area.
 * That area shows either a button to add a condition or the existing condition tree. Selection
 * changes flow through the InvisibleFields property into the rule and the enclosing form.
 * Predicates are added or edited in the EditPredicateModal dialog opened by InvokePredicateModal,
 * and only a confirmed answer reaches the rule. Model and Question are read directly while
 * rendering, so both must be set first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Fields;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Predicates;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Rules;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;

namespace Welvevex.Matchreporting.Client.Shared.Administration.Templates;

public class InvisibilityRuleView : ComponentBase
{
    /// <summary>
    /// Supplies every shown label, including the "No label" fallback used wherever a field's Label
    /// is null.
    /// </summary>
    [Inject] private IStringLocalizer<InvisibilityRuleView> _localizer { get; set; }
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
    /// The rule edited in place: InvisibleFields is replaced on each selection change and
    /// InvisibleWhen is set once a predicate is added.
    /// </summary>
    [Parameter]
    public InvisibilityRuleModel Model { get; set; }

    /// <summary>
    /// Source of the selectable fields; it is also handed to the predicate view and dialog so
    /// predicates can refer to its fields.
    /// </summary>
    [Parameter]
    public QuestionModel Question { get; set; }

    /// <summary>
    /// Only passed on to AddPredicateButton; the select and the predicate tree are rendered the
    /// same whatever its value.
    /// </summary>
    [Parameter]
    public bool CanEdit { get; set; }

    /// <summary>
    /// The form this view sits in, if any; it is told of the changes made here by code.
    /// </summary>
    [CascadingParameter]
    private EditContext _editContext { get; set; }

    /// <summary>
    /// Builds two full-width rows (xs 12 of the grid's 12 columns): the field select on top and the
    /// condition area below.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(2);
            grid.AddAttribute(3, "xs", 12);
            grid.AddAttribute(4, "ChildContent", (RenderFragment)(item =>
            {
                // Item values are field ids, so SelectedValues and its change callback both carry
                // Guids rather than labels.
                item.OpenComponent<MudSelect<Guid>>(5);
                item.AddAttribute(6, "Label", (string)_localizer["Invisible fields"]);
                item.AddAttribute(7, "MultiSelection", true);
                // The select hands over its chosen values as strings, and FormatMultiSelectionText
                // maps them back to field labels for the closed display.
                item.AddAttribute(8, "MultiSelectionTextFunc", new Func<List<string>, string>(FormatMultiSelectionText));
                item.AddAttribute(9, "SelectedValues", InvisibleFields);
                // Binding is wired by hand, so the new selection goes through the InvisibleFields
                // setter, which copies it and notifies the form.
                item.AddAttribute(10, "SelectedValuesChanged",
                    EventCallback.Factory.Create<IEnumerable<Guid>>(this, value => InvisibleFields = value));
                item.AddAttribute(11, "ChildContent", (RenderFragment)(select =>
                {
                    // One option per field, in the question's field order.
                    foreach (FieldModel field in Question.Fields)
                    {
                        select.OpenComponent<MudSelectItem<Guid>>(12);
                        select.AddAttribute(13, "Value", field.FieldId);
                        select.AddAttribute(14, "ChildContent", (RenderFragment)(selectItem =>
                        {
                            selectItem.AddContent(15, field.Label ?? _localizer["No label"]);
                        }));
                        select.CloseComponent();
                    }
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(17);
            grid.AddAttribute(18, "xs", 12);
            grid.AddAttribute(19, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudField>(20);
                item.AddAttribute(21, "Label", (string)_localizer["Invisible when"]);
                item.AddAttribute(22, "ChildContent", (RenderFragment)(field =>
                {
                    // A null InvisibleWhen means the rule has no condition yet, so only the add
                    // button shows; once set, the predicate tree replaces it.
                    if (Model.InvisibleWhen == null)
                    {
                        field.OpenComponent<AddPredicateButton>(23);
                        field.AddAttribute(24, "CanEdit", CanEdit);
                        field.AddAttribute(25, "AddPredicateClicked",
                            EventCallback.Factory.Create<PredicateModel>(this, OnAddPredicateClicked));
                        field.CloseComponent();
                    }
                    else
                    {
                        field.OpenComponent<PredicatesView>(26);
                        field.AddAttribute(27, "Model", Model.InvisibleWhen);
                        field.AddAttribute(28, "Question", Question);
                        // A predicate clicked in the tree goes to the edit flow with the clicked
                        // object itself.
                        field.AddAttribute(29, "PredicateClicked",
                            EventCallback.Factory.Create<PredicateModel>(this, OnEditPredicateClicked));
                        field.CloseComponent();
                    }
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private string GetFieldLabel(System.Guid fieldId)
    {
        return Question.Fields.First(p => p.FieldId == fieldId).Label ?? _localizer["No label"];
    }

    private void OnDeleteInvisibleFieldClicked(System.Guid fieldId)
    {
        Model.InvisibleFields.Remove(fieldId);
    }

    private IEnumerable<System.Guid> InvisibleFields
    {
        get => Model.InvisibleFields;
        // ToList stores a copy, so the rule does not keep the enumerable the select handed over.
        // The select has no For expression, so the setter tells the form.
        set
        {
            Model.InvisibleFields = value.ToList();
            _editContext?.NotifyFieldChanged(FieldIdentifier.Create(() => Model.InvisibleFields));
        }
    }


    /// <summary>
    /// Matches each string to the field whose FieldId.ToString() equals it and joins the labels
    /// with ", ". For example, two chosen fields labelled "Score" and null give "Score, No label".
    /// First throws if a string matches no field of the question.
    /// </summary>
    private string FormatMultiSelectionText(List<string> fields)
    {
        return string.Join(", ", fields.Select(p =>
            Question.Fields.First(f => f.FieldId.ToString().Equals(p)).Label ?? _localizer["No label"]));
    }


    /// <summary>
    /// The dialog works on a deep copy, so cancelling leaves the tree's predicate untouched. A
    /// confirmed answer is copied into the existing object through Apply, so the tree keeps the
    /// same instance, and the view re-renders.
    /// </summary>
    private async void OnEditPredicateClicked(PredicateModel editPredicate)
    {
        var answer =
            await InvokePredicateModal(_localizer["Edit predicate"], editPredicate.DeepCopy());

        if (answer != null)
        {
            editPredicate.Apply(answer);
            StateHasChanged();
        }
    }

    /// <summary>
    /// The new predicate itself goes to the dialog, and only a confirmed answer becomes the rule's
    /// condition; the form is told of it.
    /// </summary>
    private async void OnAddPredicateClicked(PredicateModel addPredicate)
    {
        var answer =
            await InvokePredicateModal(_localizer["Add predicate"], addPredicate);

        if (answer != null)
        {
            Model.InvisibleWhen = answer;
            _editContext?.NotifyFieldChanged(FieldIdentifier.Create(() => Model.InvisibleWhen));
            StateHasChanged();
        }
    }

    /// <summary>
    /// Returns null when the dialog is cancelled, otherwise the dialog's result data cast to
    /// PredicateModel.
    /// </summary>
    public async Task<PredicateModel> InvokePredicateModal(string title, PredicateModel predicate)
    {
        var parameters = new DialogParameters
        {
            {"Model", predicate},
            {"Question", Question}
        };

        // Clicking the backdrop does not close the dialog; it ends only through its close button
        // or its own actions.
        var options = new DialogOptions {CloseButton = true, MaxWidth = MaxWidth.Medium, FullWidth = true, BackdropClick = false};
        var dialog = _dialogService.Show<EditPredicateModal>(title, parameters, options);
        var result = await dialog.Result;
        return result.Canceled ? null : (PredicateModel) result.Data;
    }
}
