using System.Text.Json.Serialization;

namespace Welvevex.Matchreporting.Application.Features.Administration.Templates.Models.Fields;

/// <summary>
/// One input of a question. The runtime type name is a localizer key; no field type derives from
/// another.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "$type")]
[JsonDerivedType(typeof(TextFieldModel), "Text")]
[JsonDerivedType(typeof(IntFieldModel), "Int")]
[JsonDerivedType(typeof(DecimalFieldModel), "Decimal")]
[JsonDerivedType(typeof(DateFieldModel), "Date")]
[JsonDerivedType(typeof(TimeFieldModel), "Time")]
[JsonDerivedType(typeof(CheckboxFieldModel), "Checkbox")]
[JsonDerivedType(typeof(SelectFieldModel), "Select")]
[JsonDerivedType(typeof(RadioFieldModel), "Radio")]
[JsonDerivedType(typeof(FileFieldModel), "File")]
public abstract class FieldModel
{
    public Guid FieldId { get; set; }

    public string Label { get; set; }

    public string Placeholder { get; set; }

    /// <summary>A deep copy of the same runtime type.</summary>
    public FieldModel DeepCopy() => TemplateJson.Copy(this);
}

public class TextFieldModel : FieldModel
{
    /// <summary>A regular expression the text must match.</summary>
    public string Mask { get; set; }

    public int Rows { get; set; }

    public string DefaultValue { get; set; }

    public static TextFieldModel CreateDefault() => new() { FieldId = Guid.NewGuid(), Rows = 1 };
}

public class IntFieldModel : FieldModel
{
    public int Step { get; set; }

    public int? MinValue { get; set; }

    public int? MaxValue { get; set; }

    public int? DefaultValue { get; set; }

    public static IntFieldModel CreateDefault() => new() { FieldId = Guid.NewGuid(), Step = 1 };
}

public class DecimalFieldModel : FieldModel
{
    public decimal Step { get; set; }

    public decimal? MinValue { get; set; }

    public decimal? MaxValue { get; set; }

    public decimal? DefaultValue { get; set; }

    public static DecimalFieldModel CreateDefault() => new() { FieldId = Guid.NewGuid(), Step = 0.1m };
}

public class DateFieldModel : FieldModel
{
    public DateTime? DefaultValue { get; set; }

    public static DateFieldModel CreateDefault() => new() { FieldId = Guid.NewGuid() };
}

public class TimeFieldModel : FieldModel
{
    public TimeSpan? DefaultValue { get; set; }

    public static TimeFieldModel CreateDefault() => new() { FieldId = Guid.NewGuid() };
}

public class CheckboxFieldModel : FieldModel
{
    /// <summary>Allows the third, unset state; only then may DefaultValue be null.</summary>
    public bool EnableUnidentifiedState { get; set; }

    public bool? DefaultValue { get; set; }

    public static CheckboxFieldModel CreateDefault() => new() { FieldId = Guid.NewGuid(), DefaultValue = false };
}

public class SelectFieldModel : FieldModel
{
    public bool SelectMultiple { get; set; }

    public ICollection<FieldOptionModel> Options { get; set; } = new List<FieldOptionModel>();

    /// <summary>Values of Options chosen at the start.</summary>
    public List<string> DefaultValues { get; set; } = new();

    public static SelectFieldModel CreateDefault() => new() { FieldId = Guid.NewGuid() };
}

public class RadioFieldModel : FieldModel
{
    public ICollection<FieldOptionModel> Options { get; set; } = new List<FieldOptionModel>();

    /// <summary>The Value of the option chosen at the start.</summary>
    public string DefaultValue { get; set; }

    public static RadioFieldModel CreateDefault() => new() { FieldId = Guid.NewGuid() };
}

public class FileFieldModel : FieldModel
{
    public const long DefaultMaxFileSize = 5248000L;
    public const long DefaultMaxVideoFileSize = 31488000L;

    public int? MaxAllowedFiles { get; set; }

    /// <summary>Bytes per file.</summary>
    public long MaxAllowedFileSize { get; set; }

    /// <summary>Bytes per video file.</summary>
    public long MaxAllowedFileSizeVideos { get; set; }

    /// <summary>The accepted content types, for example "image/*".</summary>
    public ICollection<string> AllowedMimeTypes { get; set; } = new List<string>();

    public static FileFieldModel CreateDefault() => new()
    {
        FieldId = Guid.NewGuid(),
        MaxAllowedFiles = 1,
        MaxAllowedFileSize = DefaultMaxFileSize,
        MaxAllowedFileSizeVideos = DefaultMaxVideoFileSize
    };
}

public class FieldOptionModel
{
    /// <summary>What an answer stores.</summary>
    public string Value { get; set; }

    /// <summary>What is shown.</summary>
    public string Text { get; set; }

    /// <summary>The colour picker's text form, or empty.</summary>
    public string Color { get; set; }
}
