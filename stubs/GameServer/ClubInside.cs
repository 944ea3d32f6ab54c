// Stand-in for the game's server: what a club holds inside, its message board and its sub-clubs,
// kept in memory from the clients' own requests and the data file.
namespace GameServer;

/// <summary>A message of a club's board; sender is the author's role, "owner" or "agent".</summary>
public class ClubMessage
{
    public long id { get; set; }
    public string ts { get; set; }
    public string subj { get; set; }
    public string avatar { get; set; }
    public string sender { get; set; }
    public string message { get; set; }
    public bool only_agents { get; set; }
    public long sender_id { get; set; }
    public string sender_name { get; set; }
}

/// <summary>A game played to its end: the winner got gain, the loser paid loss; their money after it.</summary>
public record PlayedGame(Game Game, User Winner, User Loser, float Loss, float Gain, float WinnerMoney, float LoserMoney, DateTime End)
{
    public long ClubOf(User user) => Game.Participants.Find(p => p.User == user)?.ClubId ?? 0;
    public bool In(long clubId) => ClubOf(Winner) == clubId || ClubOf(Loser) == clubId;
    public float Rake => Loss - Gain;
}

public partial class ServerState
{
    long lastMessageId;
    readonly List<PlayedGame> played = new();

    /// <summary>Records a game's end, for the clubs' statistics and operation histories.</summary>
    public void Played(Game game, User winner, User loser, float loss, float gain)
    {
        lock (sync)
            played.Add(new PlayedGame(game, winner, loser, loss, gain, winner.Money(game.Currency), loser.Money(game.Currency), DateTime.UtcNow));
    }

    static string Ms(DateTime time) => new DateTimeOffset(time, TimeSpan.Zero).ToUnixTimeMilliseconds().ToString();

    /// <summary>
    /// The club's figures over its games of that type (0: all) ended between the two days ("dd.MM.yyyy"),
    /// with one entry a day that had games; null for dates that do not read.
    /// </summary>
    public object ClubInfo(Club club, int gameType, string dateStart, string dateEnd)
    {
        var culture = System.Globalization.CultureInfo.InvariantCulture;
        if (!DateTime.TryParseExact(dateStart, "dd.MM.yyyy", culture, 0, out var from) || !DateTime.TryParseExact(dateEnd, "dd.MM.yyyy", culture, 0, out var to))
            return null;
        lock (sync)
        {
            var games = played.Where(g => g.In(club.Id) && (gameType == 0 || g.Game.Type == gameType)).ToList();
            var range = games.Where(g => g.End.Date >= from && g.End.Date <= to).ToList();
            var days = range.GroupBy(g => g.End.Date).OrderBy(d => d.Key).ToList();
            return new
            {
                games_count = range.Count,
                win_count = range.Count(g => g.ClubOf(g.Winner) == club.Id),
                user_count = club.Members.Values.Count(m => m.Relation == "user"),
                agent_count = club.Members.Values.Count(m => m.Relation == "agent"),
                rake = range.Sum(g => g.Rake),
                rake_week = games.Where(g => g.End > DateTime.UtcNow.AddDays(-7)).Sum(g => g.Rake),
                games_by_dates = days.Select(d => new { games_count = d.Count(), games_win = d.Count(g => g.ClubOf(g.Winner) == club.Id), game_date = Ms(d.Key) }),
                rake_by_dates = days.Select(d => new { rake = (int)d.Sum(g => g.Rake), game_date = Ms(d.Key) })
            };
        }
    }

    /// <summary>The user's operations in the club, newest first: the winnings (9) and losses (10) of its games there.</summary>
    public List<object> Operations(Club club, User user)
    {
        lock (sync)
            return played.Where(g => g.Winner == user && g.ClubOf(user) == club.Id || g.Loser == user && g.ClubOf(user) == club.Id).OrderByDescending(g => g.End).Select(g =>
            {
                bool won = g.Winner == user;
                var other = won ? g.Loser : g.Winner;
                return (object)new
                {
                    operation_type = won ? 9 : 10, ts = Ms(g.End), avatar = user.Avatar, amount = won ? g.Gain : -g.Loss, final_balance = won ? g.WinnerMoney : g.LoserMoney,
                    initiator_id = user.Id, name = user.Name, referal_avatar = other.Avatar, referal_id = other.Id, referal_name = other.Name, game_type = g.Game.Type, game_id = g.Game.Id
                };
            }).ToList();
    }

    /// <summary>The user's relation to the club of that hash ("creator", "agent", "user"), null for none.</summary>
    public (Club club, string relation) Member(User user, string clubHash)
    {
        lock (sync)
        {
            var club = clubs.Find(c => c.Hash == clubHash);
            return club != null && club.Members.TryGetValue(user.Id, out var m) ? (club, m.Relation) : (club, null);
        }
    }

    /// <summary>The club's messages the user may read: one for agents only is the owner's and the agents'.</summary>
    public List<ClubMessage> Messages(Club club, User user)
    {
        lock (sync)
            return club.Messages.Where(m => !m.only_agents || club.Members.TryGetValue(user.Id, out var r) && r.Relation != "user").ToList();
    }

    /// <summary>The sub-clubs of the club, for its creator and agents: amount is the sum of their members' balances.</summary>
    public List<object> Subclubs(Club club)
    {
        lock (sync)
            return clubs.Where(c => c.MasterId == club.Id).Select(c => (object)new
            {
                club_name = c.Name, avatar = "", club_id = c.Id, amount = (long)c.Members.Values.Sum(m => m.Balance),
                user_count = c.Members.Values.Count(m => m.Relation == "user"), agent_count = c.Members.Values.Count(m => m.Relation == "agent")
            }).ToList();
    }

    /// <summary>Deletes the club of that hash, for its creator; else USER_NOT_OWNER.</summary>
    public int DeleteClub(User user, string clubHash)
    {
        var (club, relation) = Member(user, clubHash);
        if (club == null)
            return ResponseCodes.CLUB_NOT_EXISTS;
        if (relation != "creator")
            return ResponseCodes.USER_NOT_OWNER;
        lock (sync)
            clubs.Remove(club);
        return ResponseCodes.OK;
    }

    public long[] MessageIds(Club club, User user) => Messages(club, user).Select(m => m.id).ToArray();

    /// <summary>A new message from the club's creator or an agent; else USER_NOT_AGENT.</summary>
    public int SendMessage(User user, string clubHash, string subject, string text, bool onlyAgents)
    {
        var (club, relation) = Member(user, clubHash);
        if (club == null)
            return ResponseCodes.CLUB_NOT_EXISTS;
        if (relation != "creator" && relation != "agent")
            return ResponseCodes.USER_NOT_AGENT;
        if (string.IsNullOrEmpty(subject) || string.IsNullOrEmpty(text))
            return ResponseCodes.EMPTY_MESSAGE;
        lock (sync)
            club.Messages.Add(new ClubMessage
            {
                id = ++lastMessageId, ts = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString(), subj = subject, message = text, only_agents = onlyAgents,
                sender = relation == "creator" ? "owner" : "agent", avatar = user.Avatar, sender_id = user.Id, sender_name = user.Name
            });
        return ResponseCodes.OK;
    }

    /// <summary>Edits the message of that id, for a user of its author's role in its club.</summary>
    public int EditMessage(User user, long messageId, string subject, string text, bool onlyAgents)
    {
        lock (sync)
        {
            var club = clubs.Find(c => c.Messages.Any(m => m.id == messageId));
            if (club == null)
                return ResponseCodes.DATA_NOT_FOUND;
            var message = club.Messages.Find(m => m.id == messageId);
            string role = club.Members.TryGetValue(user.Id, out var r) ? r.Relation == "creator" ? "owner" : r.Relation : null;
            if (role != message.sender)
                return ResponseCodes.ACCESS_DENIED;
            if (string.IsNullOrEmpty(subject) || string.IsNullOrEmpty(text))
                return ResponseCodes.EMPTY_MESSAGE;
            (message.subj, message.message, message.only_agents) = (subject, text, onlyAgents);
            return ResponseCodes.OK;
        }
    }
}

static class ClubInside
{
    /// <summary>The HTTP paths of a club's inside; mapUser posts under service/.</summary>
    public static void Map(ServerState state, Action<string, Func<HttpRequest, Request, User, IResult>> mapUser, Func<HttpRequest, Request, bool, int, object, IResult> reply)
    {
        IResult Code(HttpRequest http, Request r, int code) => reply(http, r, code == ResponseCodes.OK, code, "");

        mapUser("client/get_club_messages", (http, r, user) =>
        {
            var (club, relation) = state.Member(user, r.club_hash);
            return relation == null ? Code(http, r, ResponseCodes.NOT_MEMBER) : reply(http, r, true, ResponseCodes.OK, state.Messages(club, user));
        });
        mapUser("client/subclubs/get_clubs", (http, r, user) =>
        {
            var (club, relation) = state.Member(user, r.club_hash);
            return relation is "creator" or "agent" ? reply(http, r, true, ResponseCodes.OK, state.Subclubs(club)) : Code(http, r, ResponseCodes.USER_NOT_AGENT);
        });
        mapUser("client/club_info", (http, r, user) =>
        {
            var (club, relation) = state.Member(user, r.club_hash);
            if (relation is not ("creator" or "agent"))
                return Code(http, r, ResponseCodes.USER_NOT_AGENT);
            var info = state.ClubInfo(club, r.game_type, r.date_start, r.date_end);
            return info == null ? Code(http, r, ResponseCodes.WRONG_QUERY) : reply(http, r, true, ResponseCodes.OK, info);
        });
        mapUser("client/get_club_operations", (http, r, user) =>
        {
            var (club, relation) = state.Member(user, r.club_hash);
            return relation == null ? Code(http, r, ResponseCodes.NOT_MEMBER) : reply(http, r, true, ResponseCodes.OK, state.Operations(club, user));
        });
        mapUser("clubs/delete_club", (http, r, user) => Code(http, r, state.DeleteClub(user, r.club_hash)));
        mapUser("client/send_club_message", (http, r, user) => Code(http, r, state.SendMessage(user, r.club_hash, r.subject, r.message, r.only_agents)));
        mapUser("client/edit_club_message", (http, r, user) => Code(http, r, state.EditMessage(user, r.message_id, r.subject, r.message, r.only_agents)));
    }
}
