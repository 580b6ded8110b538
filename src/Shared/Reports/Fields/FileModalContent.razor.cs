/*
 * Code-behind for a modal that shows one file descriptor, with the parent passing in the report
 * id, the file model and a delete callback. The modal raises no delete itself: OnDeleteClicked
 * only passes the chosen model back up to whichever parent bound DeleteClicked.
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
using Welvevex.Matchreporting.Application.Features.Reporting.Models.Answers;
using Welvevex.Matchreporting.Client.Infrastructure.Extensions;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Client.Infrastructure.Routes;
using Welvevex.Matchreporting.Forms.Fields;
// ReSharper disable Razor.PropertyNullableOptimization

namespace Welvevex.Matchreporting.Client.Shared.Reports.Fields;

public partial class FileModalContent
{
    [Parameter] public Guid ReportId { get; set; }
    [Parameter] public FileDescriptorModel Model { get; set; } = default!;
    [Parameter] public EventCallback<FileDescriptorModel> DeleteClicked { get; set; }

    /// <summary>
    /// Text comes from the FileInputField resource, so this modal uses that field's translations
    /// rather than its own.
    /// </summary>
    [Inject] private IStringLocalizer<FileInputField> _localizer { get; set; } = default!;
    
    private void OnDeleteClicked(FileDescriptorModel model)
    {
        // HasDelegate is false when the parent bound no handler, and in that case the click is
        // dropped without invoking anything.
        if (DeleteClicked.HasDelegate)
        {
            DeleteClicked.InvokeAsync(model);
        }
    }
}
