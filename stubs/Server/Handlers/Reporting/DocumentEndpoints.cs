// Stand-in for the backend: the document renderer. Three GET routes under
// api/documents/matches/{matchId}/ return a Word document (.docx, made with DocumentFormat.OpenXml)
// for a signed-in administrator; anyone else gets 403, an unknown match 404.
// - matchoverview: the match's details and personnel, then every report of the match with its
//   status, and each question by section with its answer rows ("Label: value; ...").
// - indictment/home, indictment/away: the same for one team: only the reports that team's role
//   (MatchRole Home or Away) has an access entry on.
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Welvevex.Matchreporting.Application.Features.Models;
using Welvevex.Matchreporting.Core.Enums;
using Welvevex.Matchreporting.Forms;
using Welvevex.Matchreporting.Stubs.Server.Identity;
using Welvevex.Matchreporting.Stubs.Server.Store;

namespace Welvevex.Matchreporting.Stubs.Server.Handlers.Reporting;

public static class DocumentEndpoints
{
    public const string ContentType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";

    public static void MapDocuments(this IEndpointRouteBuilder app)
    {
        app.MapGet("/api/documents/matches/{matchId:int}/matchoverview",
            (int matchId, StubStore store, StandInUser user) => Render(store, user, matchId, null)).RequireAuthorization();
        app.MapGet("/api/documents/matches/{matchId:int}/indictment/home",
            (int matchId, StubStore store, StandInUser user) => Render(store, user, matchId, MatchRole.Home)).RequireAuthorization();
        app.MapGet("/api/documents/matches/{matchId:int}/indictment/away",
            (int matchId, StubStore store, StandInUser user) => Render(store, user, matchId, MatchRole.Away)).RequireAuthorization();
    }

    private static IResult Render(StubStore store, StandInUser user, int matchId, MatchRole? team)
    {
        if (!user.IsAdmin)
        {
            return Results.StatusCode(StatusCodes.Status403Forbidden);
        }
        MatchdataMatch? match = store.FindMatch(matchId);
        if (match is null)
        {
            return Results.NotFound();
        }
        TeamModel? indicted = team switch
        {
            MatchRole.Home => match.Match.HomeTeam,
            MatchRole.Away => match.Match.AwayTeam,
            _ => null
        };
        string title = indicted is null ? "Match report" : $"Indictment: {indicted.Name}";
        string fileName = indicted is null ? $"{matchId}_Matchreport.docx" : $"{matchId}_Indictment_{indicted.NameAbbr}.docx";
        lock (store.Sync)
        {
            List<ReportEntity> reports = store.Reports
                .Where(r => r.MatchId == matchId)
                .Where(r => team is null || r.AccessList.Any(entry => entry.Role == team))
                .OrderBy(r => r.Title, StringComparer.OrdinalIgnoreCase)
                .ToList();
            return Results.File(Write(store, match, title, reports), ContentType, fileName);
        }
    }

    private static byte[] Write(StubStore store, MatchdataMatch match, string title, List<ReportEntity> reports)
    {
        MatchModel m = match.Match;
        using MemoryStream stream = new();
        using (WordprocessingDocument document = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
        {
            Body body = new();
            body.Append(Line(title, 36, bold: true));
            body.Append(Line(m.ToSimpleString(), 28, bold: true));
            body.Append(Line($"{store.Tournaments.FirstOrDefault(t => t.TournamentId == m.TournamentId)?.Name ?? m.TournamentId}, matchday {m.Matchday} (#{m.Number})"));
            body.Append(Line($"Date (UTC): {m.DateUTC?.ToString("yyyy-MM-dd HH:mm") ?? "-"}"));
            body.Append(Line($"Stadium: {(m.Stadium is null ? "-" : $"{m.Stadium.Name}, {m.Stadium.City}")}"));
            body.Append(Line($"Result: {m.Result?.ToShortString() ?? "-:-"} ({m.Status})"));
            body.Append(Line("Personnel", 28, bold: true));
            foreach (var person in match.Personnel)
            {
                body.Append(Line($"{person.Function}: {person.Fullname}"));
            }
            body.Append(Line("Reports", 28, bold: true));
            if (reports.Count == 0)
            {
                body.Append(Line("No reports."));
            }
            foreach (ReportEntity report in reports)
            {
                body.Append(Line(report.Title, 26, bold: true));
                body.Append(Line($"Status: {report.Status}"));
                if (!string.IsNullOrWhiteSpace(report.Description))
                {
                    body.Append(Line(report.Description));
                }
                foreach ((var section, List<Question> questions) in report.FormSections())
                {
                    body.Append(Line(section.Title, 24, bold: true));
                    foreach (Question question in questions)
                    {
                        body.Append(Line(question.Text, bold: true));
                        List<AnswerEntity> rows = report.Answers.GetValueOrDefault(question.QuestionId) ?? new();
                        if (rows.Count == 0)
                        {
                            body.Append(Line("No answer."));
                        }
                        foreach (AnswerEntity row in rows)
                        {
                            body.Append(Line(string.Join("; ", question.Fields.Select(field => $"{field.Label}: {Format(row.Row.Retrieve(field.FieldId))}"))));
                        }
                    }
                }
            }
            document.AddMainDocumentPart().Document = new Document(body);
        }
        return stream.ToArray();
    }

    /// <summary>An answer's value as text: dates as yyyy-MM-dd, lists joined, nothing as "-".</summary>
    private static string Format(object? value) => value switch
    {
        null => "-",
        string text => string.IsNullOrEmpty(text) ? "-" : text,
        bool flag => flag ? "Yes" : "No",
        DateTime date => date.ToString("yyyy-MM-dd"),
        TimeSpan time => time.ToString(@"hh\:mm"),
        System.Collections.IEnumerable items => string.Join(", ", items.Cast<object?>().Select(Format)),
        _ => Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? "-"
    };

    /// <summary>One paragraph; size in half-points.</summary>
    private static Paragraph Line(string text, int? size = null, bool bold = false)
    {
        RunProperties properties = new();
        if (bold)
        {
            properties.Append(new Bold());
        }
        if (size is int halfPoints)
        {
            properties.Append(new FontSize { Val = halfPoints.ToString() });
        }
        return new Paragraph(new Run(properties, new Text(text) { Space = SpaceProcessingModeValues.Preserve }));
    }
}
