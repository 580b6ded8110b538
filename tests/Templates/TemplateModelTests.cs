/*
 * Unit tests for the template model classes, with no rendering. They cover the search for a field
 * id through a predicate tree, and Apply and DeepCopy on predicates, commands and fields. They
 * check that commands compare equal by nested value, and which property names each
 * FluentValidation validator reports. Most inputs are built inline or taken from TemplateSamples.
 */
using FluentValidation.Results;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Commands;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Fields;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Predicates;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Rules;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Validators;
using Welvevex.Matchreporting.Client.Extensions;

namespace Welvevex.Matchreporting.Tests.Templates;

public class TemplateModelTests
{
    [Fact]
    public void ReferencesFieldId_looks_through_all_any_and_not_and_tolerates_no_predicate()
    {
        Guid deep = Guid.NewGuid();
        // The field id sits three levels down, inside Any and then Not, with a TrueModel beside it
        // that holds no field.
        PredicateModel tree = new AllModel { Predicates = { new TrueModel(), new AnyModel { Predicates = { new NotModel { Predicate = new PhoneModel { FieldId = deep } } } } } };

        Assert.True(tree.ReferencesFieldId(deep));
        Assert.False(tree.ReferencesFieldId(Guid.NewGuid()));
        // A NotModel whose Predicate was never set gives false rather than throwing.
        Assert.False(new NotModel().ReferencesFieldId(deep));
        // A null receiver also gives false, so ReferencesFieldId is reached as an extension
        // method; an instance call on null would throw.
        Assert.False(((PredicateModel?)null).ReferencesFieldId(deep));
    }

    [Fact]
    public void Apply_copies_the_state_into_the_same_instance_and_deep_copies_stay_independent()
    {
        AllModel held = new() { Predicates = { new NonEmptyModel() } };
        // The copy starts equal to held, and then gets a second predicate whose Value is a list
        // [1, 2].
        AllModel edited = (AllModel)held.DeepCopy();
        edited.Predicates.Add(new GreaterThanValueModel { Value = new List<object> { 1, 2 } });

        // Apply writes edited's state into held, and held stays the same object; the list in
        // edited is then grown to [1, 2, 3].
        held.Apply(edited);
        ((List<object>)((GreaterThanValueModel)edited.Predicates[1]).Value).Add(3);

        Assert.Equal(2, held.Predicates.Count);
        // Held still reads [1, 2], so Apply did not leave held sharing edited's list.
        Assert.Equal(new List<object> { 1, 2 }, ((GreaterThanValueModel)held.Predicates[1]).Value);
        // Applying a predicate of another type (AnyModel onto AllModel) throws ArgumentException.
        Assert.Throws<ArgumentException>(() => held.Apply(new AnyModel()));

        CreateOrEditTemplateCommand command = TemplateSamples.Rich("Copy");
        CreateOrEditTemplateCommand copy = command.DeepCopy();
        ((SelectFieldModel)copy.Form.Sections[1].Questions[0].Fields[1]).Options.First().Text = "Storm";
        // DeepCopy on a FieldModel keeps the runtime subtype, which the IsType check below
        // confirms.
        FieldModel field = command.Form.Sections[1].Questions[0].Fields[3].DeepCopy();
        ((FileFieldModel)field).AllowedMimeTypes.Add("video/*");
        Assert.Equal("Sun", ((SelectFieldModel)command.Form.Sections[1].Questions[0].Fields[1]).Options.First().Text);
        Assert.Single(((FileFieldModel)command.Form.Sections[1].Questions[0].Fields[3]).AllowedMimeTypes);
        Assert.IsType<FileFieldModel>(field);
    }

    [Fact]
    public void Commands_are_equal_by_every_nested_value()
    {
        CreateOrEditTemplateCommand command = TemplateSamples.Rich("Equal");
        CreateOrEditTemplateCommand copy = command.DeepCopy();
        // A fresh deep copy is equal under the overloaded ==.
        Assert.True(command == copy);

        ((NonEmptyModel)((AllModel)copy.Form.Sections[0].Questions[0].ValidationRules[0].ValidWhen).Predicates[0]).FieldId = Guid.NewGuid();
        // One changed field id deep inside a rule's predicate is enough to make the commands
        // unequal.
        Assert.True(command != copy);
        CreateOrEditTemplateCommand valueType = command.DeepCopy();
        ((GreaterThanValueModel)((AllModel)valueType.Form.Sections[0].Questions[0].ValidationRules[0].ValidWhen).Predicates[1]).Value = 1m;
        Assert.True(command != valueType);
    }

    [Fact]
    public void The_validators_refuse_what_the_editors_must_not_return()
    {
        // Failed yields each error's PropertyName in the order the validator reports it, so
        // Assert.Equal checks order as well as content.
        static IEnumerable<string> Failed(ValidationResult result) => result.Errors.Select(e => e.PropertyName);

        // A title of a single space is refused, so a blank title fails like an empty one.
        Assert.Contains("Title", Failed(new CreateOrEditTemplateCommandValidator().Validate(new CreateOrEditTemplateCommand { Title = " ", Form = FormModel.CreateDefault() })));
        Assert.Equal(new[] { "TemplateId", "Title" }, Failed(new MakeSnapshotCommandValidator().Validate(new MakeSnapshotCommand())));
        Assert.Contains("Title", Failed(new SectionModelValidator().Validate(new SectionModel { SectionId = Guid.NewGuid() })));
        QuestionModel question = QuestionModel.CreateDefault();
        question.ShowNPreviousAnswers = 11;
        question.ValidationRules.Add(new ValidationRuleModel { ErrorMessage = "x", InvalidFields = { Guid.NewGuid() }, ValidWhen = new TrueModel() });
        // The default question fails on Text and Fields, 11 fails ShowNPreviousAnswers, and the
        // rule naming a field the question lacks is reported under the indexed name
        // ValidationRules[0].
        Assert.Equal(new[] { "Text", "ShowNPreviousAnswers", "Fields", "ValidationRules[0]" }, Failed(new QuestionModelValidator().Validate(question)));
        // MinValue 5 above MaxValue 1 is reported on MaxValue, and DefaultValue 6 is reported as
        // out of range; Step 1 passes.
        Assert.Equal(new[] { "MaxValue", "DefaultValue" }, Failed(new IntFieldModelValidator().Validate(new IntFieldModel { FieldId = Guid.NewGuid(), Step = 1, MinValue = 5, MaxValue = 1, DefaultValue = 6 })));
        Assert.Contains("DefaultValue", Failed(new CheckboxFieldModelValidator().Validate(new CheckboxFieldModel { FieldId = Guid.NewGuid() })));
        // An unbalanced "(" is refused as a mask.
        Assert.Contains("Mask", Failed(new TextFieldModelValidator().Validate(new TextFieldModel { FieldId = Guid.NewGuid(), Rows = 1, Mask = "(" })));
        // An empty rule fails on all three properties, in this order.
        Assert.Equal(new[] { "ErrorMessage", "InvalidFields", "ValidWhen" }, Failed(new ValidationRuleModelValidator().Validate(new ValidationRuleModel())));
        Assert.Equal(new[] { "InvisibleFields", "InvisibleWhen" }, Failed(new InvisibilityRuleModelValidator().Validate(new InvisibilityRuleModel())));
        Assert.Equal(new[] { "FieldId", "Pattern" }, Failed(new RegularExpressionModelValidator().Validate(new RegularExpressionModel())));
        Assert.Contains("Predicate", Failed(new NotModelValidator().Validate(new NotModel())));
        Assert.Contains("Value", Failed(new EqualsValueModelValidator().Validate(new EqualsValueModel { FieldId = Guid.NewGuid() })));
    }
}
