using Blazored.FluentValidation;
using Blazored.LocalStorage;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using Microsoft.JSInterop;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Fields;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Predicates;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Rules;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using MediatR;
using Microsoft.Extensions.Localization;
using System.Threading.Tasks;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using System.Collections.Generic;

namespace Welvevex.Matchreporting.Client.Shared.Administration.Templates;

public partial class ValidationRuleView
{
    /// <summary>
    /// Edited in place: ErrorMessage, InvalidFields and ValidWhen are written straight onto this
    /// instance.
    /// </summary>
    [Parameter] public ValidationRuleModel Model { get; set; }
    /// <summary>
    /// Supplies the fields offered as invalid-field choices and is passed on to the predicate
    /// dialog.
    /// </summary>
    [Parameter] public QuestionModel Question { get; set; }
    [Parameter] public bool CanEdit { get; set; }
    /// <summary>
    /// The form this view sits in, if any; it is told of the changes made here by code.
    /// </summary>
    [CascadingParameter] private EditContext _editContext { get; set; }
    [Inject] private IStringLocalizer<ValidationRuleView> _localizer { get; set; }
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
    /// First throws if no field of Question has this id. A field without a label shows the
    /// localized "No label" text.
    /// </summary>
    private string GetFieldLabel(Guid fieldId)
    {
        return Question.Fields.First(p => p.FieldId == fieldId).Label ?? _localizer["No label"];
    }

    /// <summary>
    /// Adapts the select's IEnumerable to the model's list. The setter stores a fresh list, so the
    /// model never holds the sequence the select passed in, and tells the form, because the select
    /// has no For expression to do so.
    /// </summary>
    private IEnumerable<Guid> InvalidFields
    {
        get
        {
            return Model.InvalidFields;
        }
        set
        {
            Model.InvalidFields = value.ToList();
            _editContext?.NotifyFieldChanged(FieldIdentifier.Create(() => Model.InvalidFields));
        }
    }

    /// <summary>
    /// The select passes the chosen values as strings, so each is matched against the field id's
    /// ToString. First throws if a selected id is no longer among Question.Fields.
    /// </summary>
    private string FormatMultiSelectionText(List<string> fields)
    {
        return string.Join(", ", fields.Select(p => Question.Fields.First(f => f.FieldId.ToString().Equals(p)).Label ?? _localizer["No label"]));
    }

    /// <summary>
    /// The dialog works on a deep copy, so cancelling leaves the shown predicate untouched. On
    /// confirm, Apply writes the result into the existing instance, keeping its place in the
    /// predicate tree.
    /// </summary>
    private async void OnEditPredicateClicked(PredicateModel editPredicate)
    {
        var predicate = await InvokePredicateModal(_localizer["Edit predicate"], editPredicate.DeepCopy());
        if (predicate != null)
        {
            editPredicate.Apply(predicate);
            // Re-renders this component so the edited predicate shows.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Unlike edit, the passed predicate goes to the dialog as is, with no copy. On confirm, the
    /// returned predicate becomes the rule's top-level condition, and the form is told of it.
    /// </summary>
    private async void OnAddPredicateClicked(PredicateModel addPredicate)
    {
        var predicate = await InvokePredicateModal(_localizer["Add predicate"], addPredicate);
        if (predicate != null)
        {
            Model.ValidWhen = predicate;
            _editContext?.NotifyFieldChanged(FieldIdentifier.Create(() => Model.ValidWhen));
            StateHasChanged();
        }
    }

    /// <summary>
    /// Returns the dialog's predicate on confirm and null on cancel. Callers treat null as "no
    /// change".
    /// </summary>
    public async Task<PredicateModel> InvokePredicateModal(string title, PredicateModel predicate)
    {
        var parameters = new DialogParameters();

        parameters.Add(nameof(EditPredicateModal.Model), predicate);
        parameters.Add(nameof(EditPredicateModal.Question), Question);
        var options = new DialogOptions
        {
            CloseButton = true,
            MaxWidth = MaxWidth.ExtraLarge,
            FullWidth = true,
            BackdropClick = false
        };

        var result = await _dialogService.Show<EditPredicateModal>(title, parameters, options).Result;

        if (!result.Canceled)
        {
            // The dialog is expected to close with a PredicateModel as its data. Any other type
            // makes this cast throw.
            return (PredicateModel)result.Data;
        }

        return null;
    }
}
