/*
 * Code-behind for a radio-button field, where the RadioField parameter feeds its id and default
 * value to the base component through the overrides. GetColor turns an option's colour string into
 * a MudBlazor Color for rendering.
 */
using System;
using System.Net.Http;
using Blazored.LocalStorage;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using Welvevex.Matchreporting.Client.Infrastructure.Extensions;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Client.Infrastructure.Routes;
using Welvevex.Matchreporting.Forms.Fields;

namespace Welvevex.Matchreporting.Client.Shared.Reports.Fields;

public partial class RadioInputField
{
    [Parameter] public RadioField Field { get; set; } = default!;

    protected override Guid FieldId => Field.FieldId;
    protected override object? DefaultValue => Field.DefaultValue;

    public Color GetColor(string rgba)
    {
        // Matching is exact and case-sensitive: "#ff0000" gives Error and "#00ff00" gives Success.
        // Anything else, such as "#FF0000", an rgba() string or null, falls to Default.
        return rgba switch
        {
            "#ff0000" => Color.Error,
            "#00ff00" => Color.Success,
            _ => Color.Default
        };
    }
}
