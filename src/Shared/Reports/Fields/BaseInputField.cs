/*
 * Abstract base for the input components that edit one field of a report answer. Values are read
 * and written through a cascaded AnswerRowComponent and keyed by the FieldId each subclass
 * supplies. Validation runs against the question and the current answer, and the result is stored
 * in Errors for rendering. Rendering calls IsFieldVisible, which can reset the value to
 * DefaultValue, so visibility checks change state.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Welvevex.Matchreporting.Client.Services;
using Welvevex.Matchreporting.Forms;
using Welvevex.Matchreporting.Forms.Extensions;
using Welvevex.Matchreporting.Forms.FieldSets;
using Welvevex.Matchreporting.Forms.Fields;
using MudBlazor;

namespace Welvevex.Matchreporting.Client.Shared.Reports.Fields
{
    public abstract class BaseInputField : ComponentBase
    {
        [Parameter]
        public bool ShowLabel { get; set; }
        
        [Parameter]
        public bool ReadOnly { get; set; }
        
        [CascadingParameter]
        private AnswerRowComponent AnswerRowComponent { get; set; } = null!;
        
        public IQuestionService Service => AnswerRowComponent.Service;
        
        public Question Question => AnswerRowComponent.Service.Question;
        
        /// <summary>
        /// The stored object is cast directly, so it must already be a TValue; a null stored value
        /// cast to a non-nullable value type throws.
        /// </summary>
        protected TValue GetValue<TValue>() => (TValue) AnswerRowComponent.GetValue(FieldId)!;
        
        protected void SetValue(object? value) => AnswerRowComponent.SetValue(FieldId, value);
        
        public bool _isCurrentlyVisible = true;
        
        public bool IsValid => !Errors.Any();
        
        public IEnumerable<string> Errors { get; private set; } = Array.Empty<string>();
        
        public static Variant Style => Variant.Text;

        public IEnumerable<string> OnValidateField()
        {
            // The result is materialised so IsValid and the renderers can read it repeatedly
            // without validating again.
            Errors = Question.Validate(FieldId, AnswerRowComponent.AnswerRow.Answer).ToArray();
            return Errors;
        }
        

        public void Reset()
        {
            SetValue(DefaultValue);
        }

        public bool IsFieldVisible()
        {
            var isVisible =
                // do not hide fields in table field sets
                Question.FieldSet is TableFieldSet ||
                (Question.FieldSet is SimpleFieldSet && Question.IsFieldVisible(FieldId, AnswerRowComponent.AnswerRow.Answer));

            // The reset runs only when the field goes from visible to hidden, so a hidden field
            // never keeps a stale answer.
            if (_isCurrentlyVisible && !isVisible)
                Reset();

            _isCurrentlyVisible = isVisible;

            return isVisible;
        }
        
        public bool IsFieldDisabled()
        {
            // Table field sets never hide fields, so a field that would be hidden is disabled
            // instead.
            return ReadOnly || (Question.FieldSet is TableFieldSet && !Question.IsFieldVisible(FieldId, AnswerRowComponent.AnswerRow.Answer));
        }

        protected abstract Guid FieldId { get; }
        
        protected abstract object? DefaultValue { get; } 
    }
}
