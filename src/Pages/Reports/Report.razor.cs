using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Welvevex.Matchreporting.Application.Features.Reporting.Commands;
using Welvevex.Matchreporting.Application.Features.Reporting.Queries;
using Welvevex.Matchreporting.Client.Services;
using Welvevex.Matchreporting.Core.Enums;

namespace Welvevex.Matchreporting.Client.Pages.Reports;

/// <summary>
/// One report: its match, its questions by section (each with a QuestionService for this report,
/// read-only unless the user may edit a report in progress), and the submit, withdraw and close
/// button. Everything is loaded by the report id alone.
/// </summary>
[Route("/reports/{ReportId:guid}")]
[Authorize(Policy = "MATCHREPORTING.USER")]
public partial class Report
{
    [Parameter] public Guid ReportId { get; set; }

    [Inject] private IStringLocalizer<Report> _localizer { get; set; }
    [Inject] private ISnackbar _snackBar { get; set; }
    [Inject] private IMediator _mediator { get; set; }

    private GetReportByIdResponse _report;
    private Dictionary<Guid, IQuestionService> _services = new();
    private bool _loading = true;

    /// <summary>
    /// Editors change a report in progress; reviewers rate the answers of a submitted or reviewed
    /// report, whose rating buttons QuestionComponent shows only outside read-only mode.
    /// </summary>
    private bool IsReadOnly => !(_report.Permissions.CanEdit && _report.State.Status == ReportStatus.InProgress)
                               && !(_report.Permissions.CanReview && _report.State.Status is ReportStatus.Submitted or ReportStatus.InReview);

    protected override async Task OnParametersSetAsync()
    {
        _loading = true;
        var response = await LoadAsync();
        if (response is not null)
        {
            _services = response.Sections.SelectMany(section => section.Questions)
                .ToDictionary(item => item.Question.QuestionId, item => (IQuestionService)new QuestionService(_mediator, ReportId, item.Question));
        }
        _report = response;
        _loading = false;
    }

    private async Task<GetReportByIdResponse> LoadAsync()
    {
        var response = await _mediator.Send(new GetReportByIdQuery { ReportId = ReportId });
        if (response.Succeeded)
        {
            return response.Data;
        }
        foreach (var message in response.Messages)
        {
            _snackBar.Add(message, Severity.Error);
        }
        return null;
    }

    /// <summary>After a row is saved or deleted: the report's state again, since its validity may have changed.</summary>
    private async Task RefreshStateAsync()
    {
        var response = await LoadAsync();
        if (response is not null && _report is not null)
        {
            _report.State = response.State;
        }
    }

    private async Task ChangeStatusAsync(ReportStatusChange change)
    {
        var response = await _mediator.Send(new ChangeReportStatusCommand { ReportId = ReportId, Change = change });
        if (response.Succeeded)
        {
            _report.State = response.Data;
            _snackBar.Add(_localizer[response.Data.Status.ToString()], Severity.Success);
            return;
        }
        foreach (var message in response.Messages)
        {
            _snackBar.Add(message, Severity.Error);
        }
    }
}
