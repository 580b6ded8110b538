namespace Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;

/// <summary>A template's form layout: its sections of questions.</summary>
public class FormModel
{
    public List<SectionModel> Sections { get; set; } = new();

    /// <summary>The layout a new template starts from: one empty section.</summary>
    public static FormModel CreateDefault() => new() { Sections = { SectionModel.CreateDefault() } };

    public FormModel DeepCopy() => TemplateJson.Copy(this);
}
