using System.Text.Json.Serialization;

namespace Welvevex.Matchreporting.Forms.FieldSets;

/// <summary>How a question's answer rows are laid out.</summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "$type")]
[JsonDerivedType(typeof(SimpleFieldSet), "Simple")]
[JsonDerivedType(typeof(TableFieldSet), "Table")]
public abstract class FieldSet
{
}

/// <summary>One answer row; a field its rules hide is reset to its default.</summary>
public class SimpleFieldSet : FieldSet
{
}

/// <summary>Any number of rows within MinRows and MaxRows (null: no limit); hidden fields are disabled.</summary>
public class TableFieldSet : FieldSet
{
    public int? MinRows { get; set; }

    public int? MaxRows { get; set; }
}
