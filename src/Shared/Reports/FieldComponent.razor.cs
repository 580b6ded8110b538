/*
 * Parameters a parent sets to render one form field, optionally labelled or read-only.
 */
using Microsoft.AspNetCore.Components;
using Welvevex.Matchreporting.Forms.Fields;

namespace Welvevex.Matchreporting.Client.Shared.Reports;

public partial class FieldComponent
{
    /// <summary>
    /// Required by the parent; no null check is made here.
    /// </summary>
    [Parameter]
    public Field Field { get; set; } = default!;

    [Parameter]
    public bool ShowLabel { get; set; } = false;

    [Parameter]
    public bool ReadOnly { get; set; }
}
