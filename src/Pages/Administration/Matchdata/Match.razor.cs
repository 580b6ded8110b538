/*
 * Shows one match of a tournament read-only, building its markup in C# instead of Razor markup.
 * Whenever parameters are set, it sends a GetMatchByIdQuery for MatchId through MediatR and, on
 * success, stores the match and its personnel in Model and Personnel, which the following render
 * picks up. BuildRenderTree always emits a toolbar whose breadcrumbs come from TournamentId, and
 * adds the field grid and personnel table only once Model is set. Each repeated field or cell is
 * wrapped in its own region by small static helpers, so its inner sequence numbers can restart at
 * zero. Phone and email cells become tel: and mailto: links with a button that copies the raw
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Matchdata.Queries;
using Welvevex.Matchreporting.Application.Features.Models;
using Welvevex.Matchreporting.Application.Features.Models.Matches;
using Welvevex.Matchreporting.Application.Wrapper;
using Welvevex.Matchreporting.Client.Extensions;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Clipboard;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Files;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.PageHistory;
using Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;
using Welvevex.Matchreporting.Client.Shared.Common;
using Blazored.LocalStorage;
using MediatR;

namespace Welvevex.Matchreporting.Client.Pages.Administration.Matchdata;

[Route("/Administration/tournaments/{TournamentId}/matches/{MatchId:int}")]
public class Match : ComponentBase
{
    #region Parameters

    /// <summary>
    /// The id of the tournament containing the specified match,
    /// defined in the parameter descriptor of route
    /// </summary>
    [Parameter]
    public string TournamentId { get; set; }

    /// <summary>
    /// The id of the match model,
    /// defined in the parameter descriptor of route
    /// </summary>
    [Parameter]
    public int MatchId { get; set; }

    #endregion Parameters


    #region Inject

    [Inject] private IStringLocalizer<Match> _localizer { get; set; }

    [Inject] private IClipboardService _clipboardService { get; set; }

    [Inject] private PageHistoryManager _pageHistory { get; set; }

    [Inject] private IJSRuntime _jsRuntime { get; set; }

    [Inject] private ILocalStorageService _localStorage { get; set; }

    [Inject] private ClientPreferenceManager _clientPreferenceManager { get; set; }

    [Inject] private HttpClient _httpClient { get; set; }

    [Inject] private IDialogService _dialogService { get; set; }

    [Inject] private ISnackbar _snackBar { get; set; }

    [Inject] private IAuthorizationService _authorizationService { get; set; }

    [Inject] private NavigationManager _navigationManager { get; set; }

    [Inject] private IFileStorageManager _fileManager { get; set; }

    [Inject] private IMediator _mediator { get; set; }

    #endregion Inject

    #region Overrides

    /// <summary>
    /// The first render happens before the query finishes, so it shows only the toolbar with the
    /// localized "Match" title. Runs again when the route gives another MatchId.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // The query carries only MatchId; TournamentId is used just for the breadcrumbs and is not
        // sent with it.
        var response =
            await _mediator.Send(new GetMatchByIdQuery()
            {
                MatchId = MatchId,
            });

        // Model and Personnel are replaced only when PublishResult returns true; otherwise they
        // keep their previous values, which are null on the first load, so the page stays at the
        // toolbar alone.
        if (_snackBar.PublishResult(response))
        {
            Model = response.Data.Match;
            Personnel = response.Data.Personnel;
        }
    }

    #endregion Overrides


    #region Rendering

    /// <summary>
    /// Sequence numbers are fixed literals so the diff between renders can match frames; they must
    /// stay unique and constant per call site.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageToolbar>(0);
        // Uses the match's abbreviated text once loaded, else the localized placeholder title.
        builder.AddAttribute(1, "Title", Model != null ? Model.ToAbbrString() : _localizer["Match"].Value);
        builder.AddAttribute(2, "Description", _localizer["View match"].Value);
        builder.AddAttribute(3, "Breadcrumbs", CurrentBreadcrumbs);
        builder.CloseComponent();

        // Every later helper dereferences Model without a null check, so this early return
        // protects all of them.
        if (Model == null)
        {
            return;
        }

        builder.OpenComponent<MudGrid>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Sequence 2 is the lambda's ChildContent attribute and 3 starts the next item, keeping the
    /// numbers rising within this builder.
    /// </summary>
    private void RenderContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddAttribute(1, "xs", 12);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudGrid>(0);
            item.AddAttribute(1, "ChildContent", (RenderFragment)RenderMatchFields);
            item.CloseComponent();
        }));
        builder.CloseComponent();

        // The personnel section is left out entirely when the list is null or empty, rather than
        // showing an empty table.
        if (Personnel != null && Personnel.Any())
        {
            builder.OpenComponent<MudItem>(3);
            builder.AddAttribute(4, "xs", 12);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderPersonnel);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Widths are on MudBlazor's 12-column grid: Matchday and Number take 2 each and Status and
    /// Date 4 each, filling one row of 12; Home, Away and Stadium use lg 4, giving three per row on
    /// large screens, while on small screens Home and Away share a row at 6 each and Stadium takes
    /// the full width.
    /// </summary>
    private void RenderMatchFields(RenderTreeBuilder builder)
    {
        RenderField(builder, 0, 2, null, _localizer["Matchday"].Value, Model.Matchday);
        RenderField(builder, 1, 2, null, _localizer["Number"].Value, Model.Number);
        RenderField(builder, 2, 4, null, _localizer["Status"].Value, _localizer[Model.Status.ToString()].Value);
        // DateUTC is converted to the time zone of the process running the component and formatted
        // with its current culture; a missing date shows "-".
        RenderField(builder, 3, 4, null, _localizer["Date"].Value, Model.DateUTC?.ToLocalTime().ToString() ?? "-");
        RenderField(builder, 4, 6, 4, _localizer["Home"].Value, Model.HomeTeam?.Name ?? "-");
        RenderField(builder, 5, 6, 4, _localizer["Away"].Value, Model.AwayTeam?.Name ?? "-");
        RenderField(builder, 6, 12, 4, _localizer["Stadium"].Value, Model.Stadium?.Name ?? "-");
    }

    /// <summary>
    /// The region makes the inner sequence numbers local, so callers only need distinct sequence
    /// values among themselves; lg is added only when given, leaving MudItem's own default
    /// otherwise.
    /// </summary>
    private static void RenderField(RenderTreeBuilder builder, int sequence, int xs, int? lg, string label, object content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddAttribute(1, "xs", xs);
        if (lg.HasValue)
        {
            builder.AddAttribute(2, "lg", lg.Value);
        }
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudField>(0);
            item.AddAttribute(1, "InnerPadding", true);
            item.AddAttribute(2, "Label", label);
            // content is passed as an object, so numbers such as Matchday are rendered through
            // their string form.
            item.AddAttribute(3, "ChildContent", (RenderFragment)(field => field.AddContent(0, content)));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderPersonnel(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudField>(0);
        builder.AddAttribute(1, "Label", _localizer["Personnel"].Value);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(field =>
        {
            field.OpenComponent<MudTable<PersonnelModel>>(0);
            field.AddAttribute(1, "Items", Personnel);
            field.AddAttribute(2, "Elevation", 0);
            field.AddAttribute(3, "Dense", true);
            field.AddAttribute(4, "HeaderContent", (RenderFragment)RenderPersonnelHeader);
            // RowTemplate is a curried fragment: MudTable supplies each PersonnelModel and
            // receives a fragment that writes that person's row.
            field.AddAttribute(5, "RowTemplate",
                (RenderFragment<PersonnelModel>)(person => row => RenderPersonnelRow(row, person)));
            field.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderPersonnelHeader(RenderTreeBuilder builder)
    {
        RenderHeaderCell(builder, 0, _localizer["Name"].Value);
        RenderHeaderCell(builder, 1, _localizer["Function"].Value);
        RenderHeaderCell(builder, 2, _localizer["Phone"].Value);
        RenderHeaderCell(builder, 3, _localizer["Email"].Value);
    }

    private static void RenderHeaderCell(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTh>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// DataLabel repeats the header text so MudTable can label cells when it stacks rows on narrow
    /// screens; only the phone and email cells request HideSmall.
    /// </summary>
    private void RenderPersonnelRow(RenderTreeBuilder builder, PersonnelModel person)
    {
        RenderCell(builder, 0, _localizer["Name"].Value, false,
            cell => cell.AddContent(0, person.Fullname));
        RenderCell(builder, 1, _localizer["Function"].Value, false,
            cell => cell.AddContent(0, _localizer[person.Function.ToString()].Value));
        RenderCell(builder, 2, _localizer["Phone"].Value, true,
            cell => RenderCopyableLink(cell, "tel:", person.Phone));
        RenderCell(builder, 3, _localizer["Email"].Value, true,
            cell => RenderCopyableLink(cell, "mailto:", person.Email));
    }

    private static void RenderCell(RenderTreeBuilder builder, int sequence, string dataLabel, bool hideSmall, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTd>(0);
        builder.AddAttribute(1, "DataLabel", dataLabel);
        if (hideSmall)
        {
            builder.AddAttribute(2, "HideSmall", true);
        }
        builder.AddAttribute(3, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Blank or missing values render nothing, leaving the cell empty instead of an empty link and
    /// a copy button.
    /// </summary>
    private void RenderCopyableLink(RenderTreeBuilder builder, string scheme, string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return;
        }

        builder.OpenComponent<MudElement>(0);
        builder.AddAttribute(1, "HtmlTag", "a");
        builder.AddAttribute(2, "href", scheme + value);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(link => link.AddContent(0, value)));
        builder.CloseComponent();

        builder.OpenComponent<MudIconButton>(4);
        builder.AddAttribute(5, "Size", Size.Small);
        builder.AddAttribute(6, "Icon", Icons.Material.Filled.CopyAll);
        // The callback captures this row's value, so each button copies only its own cell's text;
        // the component is passed as receiver so it re-renders after the click.
        builder.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this,
            async () => await _clipboardService.CopyToClipboardAsync(value)));
        builder.CloseComponent();
    }

    #endregion Rendering


    #region Model Properties

    /// <summary>
    /// Set by OnParametersSetAsync; null means nothing has loaded yet and the render stops after
    /// the toolbar.
    /// </summary>
    public MatchModel Model { get; set; }
    public IEnumerable<PersonnelModel> Personnel { get; set; }

    #endregion Model Properties


    #region Breadcrumb items

    /// <summary>
    /// A new list is built on every read, so it reflects the current TournamentId and localization;
    /// the raw TournamentId is used both as the label and in the link to the match list.
    /// </summary>
    public List<BreadcrumbItem> CurrentBreadcrumbs => new()
    {
        new BreadcrumbItem(_localizer["Tournaments"].ToString(), href: "/Administration/tournaments/"),
        new BreadcrumbItem(TournamentId,
            href: "/Administration/tournaments/" + TournamentId + "/matches"),
    };

    #endregion Breadcrumb items
}
