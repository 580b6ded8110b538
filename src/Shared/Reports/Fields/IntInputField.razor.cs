/*
 * Code-behind for an integer input field, where the parent supplies the IntField definition and
 * the two overrides give the inherited base members that field's id and default value.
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
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Client.Infrastructure.Routes;
using Welvevex.Matchreporting.Forms.Fields;

namespace Welvevex.Matchreporting.Client.Shared.Reports.Fields;

public partial class IntInputField
{
    [Parameter] public IntField Field { get; set; } = default!;

    /// <summary>
    /// Both overrides read Field, so reading them while Field is still null throws; default! only
    /// silences the nullable warning.
    /// </summary>
    protected override Guid FieldId => Field.FieldId;
    protected override object? DefaultValue => Field.DefaultValue;
}
