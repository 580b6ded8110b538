// Replacement for the Blazored.FluentValidation package: runs the FluentValidation validators
// found for the EditContext model's runtime type and reports their messages to the EditContext.
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.RegularExpressions;
using FluentValidation;
using FluentValidation.Internal;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace Blazored.FluentValidation;

/// <summary>
/// Placed inside an EditForm: validating the EditContext (and every field change) runs the
/// validators for the model's runtime type. A validator is taken from the service container
/// (IValidator&lt;T&gt;) or else found in the loaded assemblies.
/// </summary>
public class FluentValidationValidator : ComponentBase, IDisposable
{
    private static readonly ConcurrentDictionary<Type, Type[]> ValidatorTypes = new();

    [CascadingParameter] private EditContext? CurrentEditContext { get; set; }

    [Inject] private IServiceProvider ServiceProvider { get; set; } = default!;

    private EditContext? _attached;
    private ValidationMessageStore? _messages;

    protected override void OnParametersSet()
    {
        if (CurrentEditContext is null)
        {
            throw new InvalidOperationException($"{nameof(FluentValidationValidator)} must be placed inside an EditForm.");
        }
        if (ReferenceEquals(_attached, CurrentEditContext))
        {
            return;
        }
        Detach();
        _attached = CurrentEditContext;
        _messages = new ValidationMessageStore(_attached);
        _attached.OnValidationRequested += OnValidationRequested;
        _attached.OnFieldChanged += OnFieldChanged;
    }

    /// <summary>Validates the whole model now; true when no rule fails.</summary>
    public bool Validate(Action<ValidationStrategy<object>>? options = null)
    {
        if (_attached is null || _messages is null)
        {
            return true;
        }
        ValidationResult result = Run(_attached.Model, options);
        Publish(result);
        return result.IsValid;
    }

    private void OnValidationRequested(object? sender, ValidationRequestedEventArgs args) => Validate();

    /// <summary>A field change re-checks the whole model, so every message is current.</summary>
    private void OnFieldChanged(object? sender, FieldChangedEventArgs args) => Validate();

    private ValidationResult Run(object model, Action<ValidationStrategy<object>>? options)
    {
        ValidationContext<object> context = options is null
            ? new ValidationContext<object>(model)
            : ValidationContext<object>.CreateWithOptions(model, options);
        List<ValidationFailure> failures = new();
        foreach (IValidator validator in FindValidators(model.GetType()))
        {
            failures.AddRange(validator.Validate(context).Errors);
        }
        return new ValidationResult(failures);
    }

    private IEnumerable<IValidator> FindValidators(Type modelType)
    {
        Type serviceType = typeof(IValidator<>).MakeGenericType(modelType);
        if (ServiceProvider.GetService(serviceType) is IValidator registered)
        {
            return new[] { registered };
        }
        return ValidatorTypes.GetOrAdd(modelType, FindValidatorTypes).Select(type => (IValidator)Activator.CreateInstance(type)!);
    }

    private static Type[] FindValidatorTypes(Type modelType)
    {
        Type serviceType = typeof(IValidator<>).MakeGenericType(modelType);
        return AppDomain.CurrentDomain.GetAssemblies()
            .Where(assembly => !assembly.IsDynamic && assembly.GetReferencedAssemblies().Any(name => name.Name == "FluentValidation"))
            .SelectMany(LoadableTypes)
            .Where(type => type is { IsAbstract: false, IsGenericTypeDefinition: false } && serviceType.IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
            .ToArray();
    }

    private static IEnumerable<Type> LoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException exception)
        {
            return exception.Types.OfType<Type>();
        }
    }

    private void Publish(ValidationResult result)
    {
        _messages!.Clear();
        foreach (ValidationFailure failure in result.Errors)
        {
            _messages.Add(ToFieldIdentifier(_attached!.Model, failure.PropertyName), failure.ErrorMessage);
        }
        _attached!.NotifyValidationStateChanged();
    }

    /// <summary>
    /// "Title" names a property of the model, "Fields[0].Label" one of a nested object: the
    /// message goes to the object that holds the last property, where a For expression finds it.
    /// </summary>
    private static FieldIdentifier ToFieldIdentifier(object model, string propertyPath)
    {
        object current = model;
        string[] parts = propertyPath.Split('.');
        for (int i = 0; i < parts.Length - 1; i++)
        {
            object? next = Step(current, parts[i]);
            if (next is null)
            {
                return new FieldIdentifier(model, propertyPath);
            }
            current = next;
        }
        string last = Regex.Replace(parts[^1], @"\[\d+\]$", "");
        return new FieldIdentifier(current, last);
    }

    private static object? Step(object owner, string part)
    {
        Match indexed = Regex.Match(part, @"^(\w+)\[(\d+)\]$");
        string name = indexed.Success ? indexed.Groups[1].Value : part;
        object? value = owner.GetType().GetProperty(name)?.GetValue(owner);
        if (indexed.Success && value is IEnumerable items)
        {
            return items.Cast<object>().ElementAtOrDefault(int.Parse(indexed.Groups[2].Value));
        }
        return value;
    }

    private void Detach()
    {
        if (_attached is not null)
        {
            _attached.OnValidationRequested -= OnValidationRequested;
            _attached.OnFieldChanged -= OnFieldChanged;
            _messages?.Clear();
        }
    }

    public void Dispose() => Detach();
}
