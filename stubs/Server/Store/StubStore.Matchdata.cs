// Stand-in for the backend: the match-data feed's part of the store, read once from
// Data/matchdata.json (leagues, tournaments, teams, stadiums, officials, matches with their
// results and personnel). Read-only; other areas query these lists.
using System.Text.Json;
using System.Text.Json.Serialization;
using Welvevex.Matchreporting.Application.Features.Models;
using Welvevex.Matchreporting.Application.Features.Models.Matches;
using Welvevex.Matchreporting.Core.Enums;

namespace Welvevex.Matchreporting.Stubs.Server.Store;

/// <summary>
/// Reads the match data lazily, on first access to any list, from Data/matchdata.json beside the
/// app. It then turns team, stadium, person and tournament ids into models and keeps them in
/// read-only lists. In this stub a team, person or tournament id that is not in the file makes
/// Single throw during that load, while an unknown stadium id leaves Stadium null.
/// </summary>
public record MatchdataLeague(string LeagueId, string Name);

public record MatchdataTournament(string TournamentId, string Name, string Season, string LeagueId, TournamentStatus Status);

public record MatchdataTeam(string Id, string Name, string NameAbbr, string LeagueId, string StadiumId);

/// <summary>A match as the feed gives it, with its tournament's league and season.</summary>
public record MatchdataMatch(MatchModel Match, IReadOnlyList<PersonnelModel> Personnel, string LeagueId, string Season);

public partial class StubStore
{
    private readonly Lazy<MatchdataFeed> _matchdata = new(MatchdataFeed.Load);

    public IReadOnlyList<MatchdataLeague> Leagues => _matchdata.Value.Leagues;
    public IReadOnlyList<MatchdataTournament> Tournaments => _matchdata.Value.Tournaments;
    public IReadOnlyList<MatchdataTeam> Teams => _matchdata.Value.Teams;
    public IReadOnlyList<MatchdataMatch> Matches => _matchdata.Value.Matches;

    public MatchdataMatch? FindMatch(int matchId) => Matches.FirstOrDefault(m => m.Match.MatchId == matchId);

    /// <summary>The file's shape; teams, stadiums and officials are referenced by id.</summary>
    private sealed class MatchdataFeed
    {
        public List<MatchdataLeague> Leagues { get; set; } = new();
        public List<MatchdataTournament> Tournaments { get; set; } = new();
        public List<MatchdataTeam> Teams { get; set; } = new();
        public List<StadiumModel> Stadiums { get; set; } = new();
        public List<PersonnelModel> Persons { get; set; } = new();
        [JsonPropertyName("matches")]
        public List<FeedMatch> FeedMatches { get; set; } = new();
        [JsonIgnore]
        public List<MatchdataMatch> Matches { get; private set; } = new();

        public static MatchdataFeed Load()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Data", "matchdata.json");
            JsonSerializerOptions options = new(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };
            MatchdataFeed feed = JsonSerializer.Deserialize<MatchdataFeed>(File.ReadAllText(path), options)!;
            feed.Matches = feed.FeedMatches.Select(feed.ToMatch).ToList();
            return feed;
        }

        private MatchdataMatch ToMatch(FeedMatch m)
        {
            MatchdataTournament tournament = Tournaments.Single(t => t.TournamentId == m.TournamentId);
            MatchModel match = new()
            {
                MatchId = m.MatchId,
                TournamentId = m.TournamentId,
                Matchday = m.Matchday,
                Number = m.Number,
                Status = m.Status,
                DateUTC = m.DateUTC,
                HomeTeam = ToTeam(m.HomeTeamId),
                AwayTeam = ToTeam(m.AwayTeamId),
                Stadium = Stadiums.FirstOrDefault(s => s.Id == m.StadiumId),
                Result = new ResultModel { HomeGoals = m.HomeGoals, AwayGoals = m.AwayGoals }
            };
            List<PersonnelModel> personnel = m.Personnel.Select(p =>
            {
                PersonnelModel person = Persons.Single(x => x.PersonId == p.PersonId);
                return new PersonnelModel { PersonId = person.PersonId, Fullname = person.Fullname, Phone = person.Phone, Email = person.Email, Function = p.Function };
            }).ToList();
            return new MatchdataMatch(match, personnel, tournament.LeagueId, tournament.Season);
        }

        private TeamModel ToTeam(string id)
        {
            MatchdataTeam team = Teams.Single(t => t.Id == id);
            return new TeamModel { Id = team.Id, Name = team.Name, NameAbbr = team.NameAbbr };
        }
    }

    private sealed record FeedMatch(int MatchId, string TournamentId, int Matchday, int Number, MatchStatus Status, DateTime? DateUTC,
        string HomeTeamId, string AwayTeamId, string StadiumId, int? HomeGoals, int? AwayGoals, List<FeedPersonnel> Personnel);

    private sealed record FeedPersonnel(string PersonId, PersonnelFunction Function);
}
