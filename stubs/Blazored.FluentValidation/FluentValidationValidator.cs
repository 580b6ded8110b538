// Stand-in for the package Blazored.FluentValidation, which no registry here serves: the
// FluentValidationValidator component, placed inside an EditForm, runs the FluentValidation
// validator of the form model's runtime type and shows its failures through the EditContext.
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using FluentValidation;
using FluentValidation.Internal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace Blazored.FluentValidation;

public class FluentValidationValidator : ComponentBase, IDisposable
{
    /// <summary>Validator types found by scanning a model's assembly, by model type (null: none).</summary>
    private static readonly ConcurrentDictionary<Type, Type?> ScannedValidators = new();

    [Inject] private IServiceProvider ServiceProvider { get; set; } = default!;

    [CascadingParameter] private EditContext? CurrentEditContext { get; set; }

    private EditContext? _editContext;
    private ValidationMessageStore? _messages;

    protected override void OnParametersSet()
    {
        if (CurrentEditContext is null)
        {
            throw new InvalidOperationException($"{nameof(FluentValidationValidator)} requires a cascading EditContext; put it inside an EditForm.");
        }
        if (ReferenceEquals(CurrentEditContext, _editContext))
        {
            return;
        }
        Detach();
        _editContext = CurrentEditContext;
        _messages = new ValidationMessageStore(_editContext);
        _editContext.OnValidationRequested += ValidationRequested;
        _editContext.OnFieldChanged += FieldChanged;
    }

    /// <summary>Validates the whole model with the given options (rule sets, properties) and shows the failures.</summary>
    public bool Validate(Action<ValidationStrategy<object>>? options = null)
    {
        if (_editContext is null)
        {
            throw new InvalidOperationException($"{nameof(FluentValidationValidator)} has not been rendered inside an EditForm yet.");
        }
        ValidateModel(options);
        return !_editContext.GetValidationMessages().Any();
    }

    private void ValidationRequested(object? sender, ValidationRequestedEventArgs args) => ValidateModel(null);

    private void ValidateModel(Action<ValidationStrategy<object>>? options)
    {
        IEnumerable<(FieldIdentifier Field, string Message)> failures = Run(options);
        _messages!.Clear();
        foreach ((FieldIdentifier field, string message) in failures)
        {
            _messages.Add(field, message);
        }
        _editContext!.NotifyValidationStateChanged();
    }

    /// <summary>A changed field is re-checked: the model is validated and only that field's messages are replaced.</summary>
    private void FieldChanged(object? sender, FieldChangedEventArgs args)
    {
        FieldIdentifier changed = args.FieldIdentifier;
        List<(FieldIdentifier Field, string Message)> failures = Run(null).Where(failure => failure.Field.Equals(changed)).ToList();
        _messages!.Clear(changed);
        foreach ((FieldIdentifier field, string message) in failures)
        {
            _messages.Add(field, message);
        }
        _editContext!.NotifyValidationStateChanged();
    }

    private List<(FieldIdentifier Field, string Message)> Run(Action<ValidationStrategy<object>>? options)
    {
        object model = _editContext!.Model;
        IValidator? validator = FindValidator(model.GetType());
        if (validator is null)
        {
            return new();
        }
        ValidationContext<object> context = options is null
            ? new ValidationContext<object>(model)
            : ValidationContext<object>.CreateWithOptions(model, options);
        return validator.Validate(context).Errors
            .Select(failure => (ToFieldIdentifier(model, failure.PropertyName), failure.ErrorMessage))
            .ToList();
    }

    /// <summary>The validator registered for the type, else one with a parameterless constructor in the type's assembly.</summary>
    private IValidator? FindValidator(Type modelType)
    {
        Type validatorInterface = typeof(IValidator<>).MakeGenericType(modelType);
        if (ServiceProvider.GetService(validatorInterface) is IValidator registered)
        {
            return registered;
        }
        Type? scanned = ScannedValidators.GetOrAdd(modelType, _ => modelType.Assembly.GetTypes().FirstOrDefault(type =>
            !type.IsAbstract && !type.IsGenericTypeDefinition && validatorInterface.IsAssignableFrom(type)
            && type.GetConstructor(Type.EmptyTypes) is not null));
        return scanned is null ? null : (IValidator)Activator.CreateInstance(scanned)!;
    }

    /// <summary>
    /// Maps a failure's property path ("Title", "Options.AutoSubmit", "Items[2].Name") to the
    /// object and property a field's For expression names.
    /// </summary>
    private static FieldIdentifier ToFieldIdentifier(object model, string propertyPath)
    {
        object current = model;
        string[] segments = propertyPath.Split('.');
        for (int i = 0; i < segments.Length - 1 && current is not null; i++)
        {
            current = Step(current, segments[i]);
        }
        return new FieldIdentifier(current ?? model, segments[^1]);
    }

    private static object? Step(object owner, string segment)
    {
        int bracket = segment.IndexOf('[');
        string name = bracket < 0 ? segment : segment[..bracket];
        object? value = owner.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance)?.GetValue(owner);
        if (bracket < 0 || value is not IEnumerable items)
        {
            return value;
        }
        int index = int.Parse(segment[(bracket + 1)..segment.IndexOf(']')]);
        return items.Cast<object?>().ElementAtOrDefault(index);
    }

    private void Detach()
    {
        if (_editContext is not null)
        {
            _editContext.OnValidationRequested -= ValidationRequested;
            _editContext.OnFieldChanged -= FieldChanged;
        }
    }

    public void Dispose() => Detach();
}
