/*
 * Loads and holds one saved version of a template, picked by the template id and version number in
 * the route. Each time parameters are set, those two values go to the mediator as a query. On
 * success the title, description and form are copied into private fields. On failure each returned
 * message is shown as an error snackbar.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Blazored.LocalStorage;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Http.Json;
using MudBlazor;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Models;
using MediatR;
using Welvevex.Matchreporting.Application.Features.Administration.Templates.Queries;

namespace Welvevex.Matchreporting.Client.Pages.Administration.Snapshots;



[Route("/administration/templates/{templateId:guid}/snapshot/{version:int}")]
public partial class Details
{
    [Inject] private IStringLocalizer<Details> _localizer { get; set; }
    [Inject] private IMediator _mediator { get; set; }
    [Inject] private ISnackbar _snackBar { get; set; }

    /// <summary>
    /// Null until a query first succeeds.
    /// </summary>
    private FormModel _formModel;

    private string? _title;
    private string? _description;

    [Parameter]
    public Guid TemplateId { get; set; }

    [Parameter]
    public int Version { get; set; }

    protected override async Task OnParametersSetAsync()
    {
        // Runs whenever the route values are set, so a navigation that reuses this page with new
        // parameters loads that snapshot.
        var response = await _mediator.Send(new GetTemplateSnapshotByIdQuery() { TemplateId = TemplateId, Version = Version });
        // On failure the fields are left unchanged, so a failed reload after navigation keeps the
        // earlier snapshot's values.
        if (response.Succeeded)
        {
            _title = response.Data.Title;
            _description = response.Data.Description;
            _formModel = response.Data.Form;
        }
        else
        {
            // Adds one snackbar per message; an empty message list shows nothing.
            foreach (var message in response.Messages)
            {
                _snackBar.Add(message, Severity.Error);
            }
        }
    }
}
