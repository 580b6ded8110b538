/*
 * Code-behind for one node of a predicate tree in an administration template editor. Value
 * predicates (equals, greater than, lesser than) hold one typed value, and the type picked in the
 * UI decides which default value they get. Group predicates (all, any, not) gain, edit and lose
 * child predicates through dialogs. Adding and editing go through InvokePredicateModal, which
 * opens EditPredicateModal with the predicate and Question and yields null on cancel. Adding and
 * deleting change the tree in code, so both then tell the cascaded EditContext and re-render.
 */
namespace Welvevex.Matchreporting.Client.Shared.Administration.Templates
{
    using MudBlazor;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.Extensions.Localization;
    using Blazored.LocalStorage;
    using Microsoft.JSInterop;
    using MediatR;
    using System.Net.Http;
    using Client.Infrastructure.Managers.Files;
    using Client.Infrastructure.Managers.Preferences;
    using Client.Extensions;
    using Client.Models.Enums;
    using Matchreporting.Application.Features.Administration.Templates.Models.Predicates;
    using Matchreporting.Application.Features.Administration.Templates.Models.Fields;
    using Client.Shared.Dialogs;
    using Application.Features.Administration.Templates.Models;
    using System.Threading.Tasks;
    using System.Collections;

    /// <summary>
    /// Blazor snippet
    /// </summary>
    public partial class PredicateView
    {
        [Inject] private IDialogService _dialogService { get; set; }

        [Parameter]
        public PredicateModel Model { get; set; }
        [Parameter]
        public QuestionModel Question { get; set; }
        [Parameter]
        public bool CanEdit { get; set; }
        /// <summary>
        /// The form this view sits in, if any; it is told of the predicates added or deleted here,
        /// which change by code, not through an input.
        /// </summary>
        [CascadingParameter]
        private EditContext _editContext { get; set; }

        #region Fields
        /// <summary>
        /// Stays Text when the model has no value or its value has a type that ValueTypeOf does not
        /// list.
        /// </summary>
        private ObjectValueType _selectedValueType = ObjectValueType.Text;
        /// <summary>
        /// Only a non-empty list sets this, and only from the list's first element; an empty list
        /// leaves it at Text.
        /// </summary>
        private ObjectValueType _selectedInnerValueType = ObjectValueType.Text;
        #endregion

        #region Lifecycle Events
        protected override void OnInitialized()
        {
            base.OnInitialized();

            // An existing value keeps its runtime type, so the type (and a list's inner type)
            // opens on it and ValueTypeView renders it.
            var value = (Model as EqualsValueModel)?.Value ?? (Model as GreaterThanValueModel)?.Value ?? (Model as LesserThanValueModel)?.Value;
            // A null value matches no type arm and falls to the discard, so a predicate without a
            // value opens as Text.
            _selectedValueType = ValueTypeOf(value);
            if (value is IList list && list.Count > 0)
            {
                _selectedInnerValueType = ValueTypeOf(list[0]);
            }

            // At most one branch runs, because the model has one runtime type. A null value gets
            // the default of the type chosen above, so the value editor always has something to
            // bind to.
            if (Model is EqualsValueModel e && e.Value is null)
            {
                e.Value = _selectedValueType.CreateDefault();
            }
            else if (Model is GreaterThanValueModel gt && gt.Value is null)
            {
                gt.Value = _selectedValueType.CreateDefault();
            }
            else if (Model is LesserThanValueModel lt && lt.Value is null)
            {
                lt.Value = _selectedValueType.CreateDefault();
            }
        }

        /// <summary>
        /// Any type not listed here maps to Text. A string is not an IList, so it also lands in
        /// Text.
        /// </summary>
        private static ObjectValueType ValueTypeOf(object value) => value switch
        {
            int => ObjectValueType.Integer,
            decimal => ObjectValueType.Decimal,
            TimeSpan => ObjectValueType.Time,
            DateTime => ObjectValueType.Date,
            bool => ObjectValueType.Bool,
            IList => ObjectValueType.List,
            _ => ObjectValueType.Text
        };
        #endregion

        #region Event Handlers
        /// <summary>
        /// A type change throws away the current value and puts the new type's default in its
        /// place. For group models only the selected type is stored.
        /// </summary>
        private void OnSelectedValueTypeChanged(ObjectValueType valueType)
        {
            if (Model is EqualsValueModel e)
            {
                e.Value = valueType.CreateDefault();
            }
            else if (Model is GreaterThanValueModel gt)
            {
                gt.Value = valueType.CreateDefault();
            }
            else if (Model is LesserThanValueModel lt)
            {
                lt.Value = valueType.CreateDefault();
            }

            _selectedValueType = valueType;
        }

        /// <summary>
        /// On an all or any model the dialog's result is appended to the children. On a not model
        /// it replaces the single child.
        /// </summary>
        private async void OnAddPredicateClicked(PredicateModel addPredicate)
        {
            var predicate = await InvokePredicateModal(_localizer["Add predicate"], addPredicate);
            if (predicate != null)
            {
                if (Model is AllModel all)
                {
                    all.Predicates.Add(predicate);
                }
                else if (Model is AnyModel any)
                {
                    any.Predicates.Add(predicate);
                }
                else if (Model is NotModel not)
                {
                    not.Predicate = predicate;
                }

                _editContext?.NotifyFieldChanged(FieldIdentifier.Create(() => Model));
                StateHasChanged();
            }
        }

        private async void OnEditPredicateClicked(PredicateModel editPredicate)
        {
            // The dialog works on a deep copy, so cancelling leaves the original untouched. Apply
            // then copies the result onto the same instance rather than replacing it in the
            // parent's list.
            var predicate = await InvokePredicateModal(_localizer["Edit predicate"], editPredicate.DeepCopy());
            if (predicate != null)
            {
                editPredicate.Apply(predicate);
                StateHasChanged();
            }
        }

        private async void OnDeletePredicateClicked(PredicateModel deletePredicate)
        {
            // Nothing changes unless the user confirms.
            if (await _dialogService.InvokeConfirmationModal(_localizer["Confirm delete"], _localizer["Predicate will be deleted. Are you sure?"]))
            {
                if (Model is AllModel all)
                {
                    all.Predicates.Remove(deletePredicate);
                }
                else if (Model is AnyModel any)
                {
                    any.Predicates.Remove(deletePredicate);
                }
                else if (Model is NotModel not)
                {
                    // A not model holds only one child, so deleting it clears that child.
                    not.Predicate = null;
                }

                _editContext?.NotifyFieldChanged(FieldIdentifier.Create(() => Model));
                StateHasChanged();
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The dialog parameters are matched by name to EditPredicateModal's parameters.
        /// BackdropClick is false, so clicking outside the dialog does not close it.
        /// </summary>
        public async Task<PredicateModel> InvokePredicateModal(string title, PredicateModel predicate)
        {
            var parameters = new DialogParameters();
            parameters.Add("Model", predicate);
            parameters.Add("Question", Question);

            var options = new DialogOptions()
            {
                CloseButton = true,
                MaxWidth = MaxWidth.ExtraLarge,
                FullWidth = true,
                BackdropClick = false
            };

            var dialog = _dialogService.Show<EditPredicateModal>(title, parameters, options);
            // Waits until the dialog closes, whether it was confirmed or cancelled.
            var result = await dialog.Result;

            if (!result.Canceled)
            {
                // On confirm the data is cast back to PredicateModel. On cancel the method returns
                // null, which every caller treats as no change.
                return (PredicateModel)result.Data;
            }

            return null;
        }
        #endregion
    }
}
