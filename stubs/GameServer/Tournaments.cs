// Part of the stand-in for the game's server: the tournaments (queue "incoming-general"), from its data
// file or the tests' "tournament" command, their start given in seconds after that. Registration for
// diamonds, reminders (2010), the start's pairing of the registered players into tournament games
// played on the backgammon tables (2011), tours with a rebuy break (2020), a player without an
// opponent advanced by draw (2014), prizes (2019), a delayed (2017) or cancelled (2018) start, and
// the tournament history over HTTP.
using System.Text.Json;

namespace GameServer;

/// <summary>
/// A tournament as the data file gives it: remind, delay and break_time are seconds (the reminder
/// before the start, one delay of a start short of players, the rebuy break after a tour).
/// </summary>
public record TournamentEntry(long tournament_id, string name, int game_type, int match_points, float enter_amount, int start_in,
    bool rebuy, float rebuy_cost, List<float> prizes, int min_players, int delay, int remind, int break_time);

public class Cup
{
    public TournamentEntry E;
    public long Start, BreakEnd;
    public TournamentStatus Status;
    public bool Delayed, Reminded, LastReminded;
    public List<(User user, long club)> Players = new();
    public List<CupStage> Stages = new();
    /// <summary>The players going on to the next tour.</summary>
    public List<User> Next = new();
    public Dictionary<User, int> Places = new();
}

public class CupStage
{
    public int Number;
    public long StartTime;
    public List<User> Players = new(), Losers = new();
    public List<CupMatch> Matches = new();
}

public class CupMatch
{
    public Game Game;
    public User First, Second, Winner;
    public long StartTime;
}

record TournamentMessage(int action_id, string user_hash, long tournament_id, long club_id, long stage_id);

record TournamentRequest(string user_hash, long tournament_id);

public class Tournaments
{
    readonly ServerState state;
    readonly Broker broker;
    readonly BackgammonGames games;
    readonly object sync = new();
    readonly List<Cup> cups = new();
    readonly HashSet<User> hallWatchers = new();
    readonly Dictionary<long, HashSet<User>> lobbyWatchers = new();
    readonly Timer timer;

    static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    public Tournaments(ServerState state, Broker broker, BackgammonGames games, IEnumerable<TournamentEntry> entries)
    {
        this.state = state;
        this.broker = broker;
        this.games = games;
        foreach (var e in entries ?? new List<TournamentEntry>())
            Add(e);
        timer = new Timer(_ => Tick(), null, 500, 500);
    }

    public void Add(TournamentEntry e)
    {
        lock (sync)
            cups.Add(new Cup { E = e, Start = Now + e.start_in * 1000L });
    }

    void Send(User user, int action, bool success, int code, object content) =>
        broker.Publish(user.Queue, new { action_id = action, game_type = 4, current_server_time = Now, success, code, content });

    void SendPlayers(Cup c, int action, Func<User, object> content)
    {
        foreach (var (user, _) in c.Players)
            Send(user, action, true, ResponseCodes.OK, content(user));
    }

    object Json(Cup c, User u) => new
    {
        tournamentId = c.E.tournament_id, tournamentName = c.E.name, gameType = c.E.game_type, maxPoints = c.E.match_points, status = (int)c.Status,
        ts_start = c.Start, enterAmount = c.E.enter_amount, reBuy = c.E.rebuy, maxReBuyCost = c.E.rebuy_cost, minPlayers = c.E.min_players,
        PlayerInTournament = c.Players.Any(p => p.user == u), prizes = c.E.prizes ?? new(),
        participants = c.Players.Select(p => new { user_id = p.user.Id, nickname = p.user.Name, balance = 0 }),
        stages = c.Stages.Select(s => StageJson(c, s, u))
    };

    /// <summary>A player is in a tour until it loses there (a rebuy puts it back).</summary>
    static object StageJson(Cup c, CupStage s, User u) => new
    {
        stageId = s.Number, tournamentId = c.E.tournament_id, stageStartTime = s.StartTime, PlayerInStage = s.Players.Contains(u) && !s.Losers.Contains(u),
        matches = s.Matches.Select(m => new { matchId = m.Game.Id, status = m.Winner != null ? 2 : 1, firstPlayerName = m.First.Name, secondPlayerName = m.Second.Name, winnerId = m.Winner?.Id ?? 0 })
    };

    object Notice(Cup c, int stageId = 0) => new { game_type = c.E.game_type, tournament_id = c.E.tournament_id, tournamentName = c.E.name, ts_start = c.Start, stageId, stage = stageId };

    /// <summary>The hall (2005) and the tournament's lobby (2007) are told of a change.</summary>
    void Changed(Cup c)
    {
        foreach (var u in hallWatchers)
            Send(u, 2005, true, ResponseCodes.OK, cups.Select(x => Json(x, u)));
        if (lobbyWatchers.TryGetValue(c.E.tournament_id, out var watchers))
            foreach (var u in watchers)
                Send(u, 2007, true, ResponseCodes.OK, Json(c, u));
    }

    public void Handle(User user, string json)
    {
        var m = JsonSerializer.Deserialize<TournamentMessage>(json);
        lock (sync)
        {
            var c = cups.Find(x => x.E.tournament_id == m.tournament_id);
            switch (m.action_id)
            {
                case 2004:
                    hallWatchers.Add(user);
                    Send(user, 2004, true, ResponseCodes.OK, cups.Select(x => Json(x, user)));
                    return;
                case 2006:
                    if (!lobbyWatchers.ContainsKey(m.tournament_id))
                        lobbyWatchers[m.tournament_id] = new();
                    lobbyWatchers[m.tournament_id].Add(user);
                    Send(user, 2006, c != null, c != null ? ResponseCodes.OK : 2003, c == null ? null : Json(c, user));
                    return;
                case 2008:
                    var stage = c?.Stages.Find(s => s.Number == m.stage_id);
                    Send(user, 2008, stage != null, stage != null ? ResponseCodes.OK : 2006, stage == null ? null : StageJson(c, stage, user));
                    return;
                case 2000:
                    int code = c == null ? 2003 : c.Players.Any(p => p.user == user) ? 2000 : c.Status != TournamentStatus.UnStart ? 2001
                        : user.Diamonds < c.E.enter_amount ? ResponseCodes.NO_FUNDS : ResponseCodes.OK;
                    if (code == ResponseCodes.OK)
                    {
                        user.Diamonds -= c.E.enter_amount;
                        c.Players.Add((user, m.club_id));
                    }
                    broker.Publish(user.Queue, new { action_id = 2000, game_type = 4, success = code == ResponseCodes.OK, code, content = "", tournament_name = c?.E.name, tournament_id = m.tournament_id, tournamentStart = c?.Start ?? 0 });
                    break;
                case 2001:
                    code = c == null ? 2003 : !c.Players.Any(p => p.user == user) ? 2005 : c.Status != TournamentStatus.UnStart ? 2001 : ResponseCodes.OK;
                    if (code == ResponseCodes.OK)
                    {
                        user.Diamonds += c.E.enter_amount;
                        c.Players.RemoveAll(p => p.user == user);
                    }
                    Send(user, 2001, code == ResponseCodes.OK, code, null);
                    break;
                case 2003:
                    // Only a loser of the tour just ended buys back in, during the break.
                    var last = c?.Stages.LastOrDefault();
                    code = c == null ? 2003 : c.Status != TournamentStatus.OnBreak || !c.E.rebuy ? 2008 : !last.Losers.Contains(user) ? 2000
                        : user.Diamonds < c.E.rebuy_cost ? ResponseCodes.NO_FUNDS : ResponseCodes.OK;
                    if (code == ResponseCodes.OK)
                    {
                        user.Diamonds -= c.E.rebuy_cost;
                        last.Losers.Remove(user);
                        c.Next.Add(user);
                    }
                    Send(user, 2003, code == ResponseCodes.OK, code, code == ResponseCodes.OK ? last.Number + 1 : 0);
                    break;
                default:
                    Console.WriteLine($"AMQP incoming-general action {m.action_id} unhandled");
                    return;
            }
            Console.WriteLine($"Tournament {m.tournament_id}: action {m.action_id} from {user.Queue} -> {(c == null ? "none" : string.Join(",", c.Players.Select(p => p.user.Id)))}");
            if (c != null)
                Changed(c);
        }
    }

    void Tick()
    {
        lock (sync)
        {
            foreach (var c in cups)
            {
                try
                {
                    Step(c);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"Tournament {c.E.tournament_id} tick failed: {e.Message}");
                }
            }
        }
    }

    void Step(Cup c)
    {
        long now = Now;
        if (c.Status == TournamentStatus.UnStart)
        {
            if (!c.Reminded && now >= c.Start - c.E.remind * 1000L)
            {
                c.Reminded = true;
                SendPlayers(c, 2010, u => new { game_type = c.E.game_type, tournament_id = c.E.tournament_id, club_id = c.Players.Find(p => p.user == u).club, tournamentName = c.E.name, ts_start = c.Start, stageStartTime = c.Start, inviteNumber = 1, stage = 1, stageId = 1 });
            }
            if (!c.LastReminded && now >= c.Start - 3000)
            {
                c.LastReminded = true;
                SendPlayers(c, 2010, u => new { game_type = c.E.game_type, tournament_id = c.E.tournament_id, club_id = c.Players.Find(p => p.user == u).club, tournamentName = c.E.name, ts_start = c.Start, stageStartTime = c.Start, inviteNumber = 0, stage = 1, stageId = 1 });
            }
            if (now < c.Start)
                return;
            if (c.Players.Count >= Math.Max(2, c.E.min_players))
            {
                StartStage(c, c.Players.Select(p => p.user).ToList());
            }
            else if (c.E.delay > 0 && !c.Delayed)
            {
                c.Delayed = true;
                c.Reminded = c.LastReminded = false;
                c.Start = now + c.E.delay * 1000L;
                SendPlayers(c, 2017, u => Notice(c));
            }
            else
            {
                c.Status = TournamentStatus.Canceled;
                foreach (var (user, _) in c.Players)
                    user.Diamonds += c.E.enter_amount;
                SendPlayers(c, 2018, u => Notice(c));
            }
            Changed(c);
        }
        else if (c.Status == TournamentStatus.InProcess)
        {
            var stage = c.Stages.Last();
            bool changed = false;
            foreach (var m in stage.Matches.Where(x => x.Winner == null && x.Game.Table?.G.status == 1))
            {
                m.Winner = m.Game.Table.G.winnerId == m.First.Id ? m.First : m.Second;
                stage.Losers.Add(m.Winner == m.First ? m.Second : m.First);
                c.Next.Add(m.Winner);
                changed = true;
            }
            if (stage.Matches.All(x => x.Winner != null))
                EndStage(c, stage);
            else if (changed)
                Changed(c);
        }
        else if (c.Status == TournamentStatus.OnBreak && now >= c.BreakEnd)
        {
            StartStage(c, c.Next);
        }
    }

    /// <summary>Pairs the tour's players in order into games; one left over goes on by draw.</summary>
    void StartStage(Cup c, List<User> players)
    {
        var stage = new CupStage { Number = c.Stages.Count + 1, StartTime = Now, Players = players.ToList() };
        c.Stages.Add(stage);
        c.Status = TournamentStatus.InProcess;
        c.Next = new();
        var created = JsonSerializer.Deserialize<Message>($"{{\"points\":{c.E.match_points},\"max_rate_factor\":1,\"currency_code\":{GameCurrencyCode.TOURNAMENT}}}");
        for (int i = 0; i + 1 < players.Count; i += 2)
        {
            var game = new Game
            {
                Type = c.E.game_type, Created = created, Currency = GameCurrencyCode.TOURNAMENT, Visible = false, GameState = "FirstMoveDiceGeneration",
                Tournament = new TournamentData { tournamentId = c.E.tournament_id, tournamentName = c.E.name }
            };
            foreach (var user in new[] { players[i], players[i + 1] })
                game.Participants.Add(new Participant { User = user, Nickname = user.Name, Avatar = user.Avatar, Gamer = true, Initiator = user == players[i], ClubId = c.Players.Find(p => p.user == user).club });
            state.AddGame(game);
            games.Confirmed(game);
            stage.Matches.Add(new CupMatch { Game = game, First = players[i], Second = players[i + 1], StartTime = Now });
            foreach (var user in new[] { players[i], players[i + 1] })
                Send(user, 2011, true, ResponseCodes.OK, new { game_type = c.E.game_type, tournament_id = c.E.tournament_id, game_id = game.Id, currency = GameCurrencyCode.TOURNAMENT, matchPoints = c.E.match_points });
        }
        if (players.Count % 2 == 1)
        {
            c.Next.Add(players[^1]);
            Send(players[^1], 2014, true, ResponseCodes.OK, Notice(c, stage.Number + 1));
        }
        Console.WriteLine($"Tournament {c.E.tournament_id}: tour {stage.Number} of {players.Count} players, games {string.Join(",", stage.Matches.Select(m => m.Game.Id))}");
    }

    /// <summary>The last player left wins; otherwise the rebuy break before the next tour.</summary>
    void EndStage(Cup c, CupStage stage)
    {
        if (c.Next.Count == 1)
        {
            Finish(c, c.Next[0]);
            return;
        }
        c.Status = TournamentStatus.OnBreak;
        c.BreakEnd = Now + c.E.break_time * 1000L;
        SendPlayers(c, 2020, u => new { tournamentName = c.E.name, tournamentId = c.E.tournament_id, costReBuy = c.E.rebuy ? c.E.rebuy_cost : 0, finishedStageId = stage.Number, playerLose = stage.Losers.Contains(u), drawStartTime = c.BreakEnd });
        Changed(c);
    }

    /// <summary>Places by the last tour each player reached; the places with a prize get it (2019).</summary>
    void Finish(Cup c, User winner)
    {
        c.Status = TournamentStatus.Finished;
        var order = c.Players.Select(p => p.user).OrderByDescending(u => u == winner).ThenByDescending(u => c.Stages.FindLastIndex(s => s.Players.Contains(u))).ToList();
        for (int i = 0; i < order.Count; i++)
            c.Places[order[i]] = i + 1;
        var prizes = c.E.prizes ?? new();
        for (int i = 0; i < Math.Min(prizes.Count, order.Count); i++)
        {
            if (prizes[i] <= 0)
                continue;
            order[i].Diamonds += prizes[i];
            broker.Publish(order[i].Queue, new
            {
                action_id = 2019, game_type = c.E.game_type, current_server_time = Now,
                content = new { tournamentName = c.E.name, tournamentId = c.E.tournament_id, clubId = c.Players.Find(p => p.user == order[i]).club, placeNumber = i + 1, amountPrize = prizes[i], gameType = c.E.game_type }
            });
        }
        Console.WriteLine($"Tournament {c.E.tournament_id}: won by {winner.Queue}");
        Changed(c);
    }

    /// <summary>HTTP: the tournaments the user played to their end, and the user's games of one.</summary>
    public void Map(WebApplication app)
    {
        app.MapPost("/api/service/client/get_tournament_history", (TournamentRequest r) =>
        {
            var user = state.Find(r.user_hash);
            lock (sync)
                return Results.Json(new
                {
                    success = user != null, code = user != null ? ResponseCodes.OK : ResponseCodes.USER_NOT_EXISTS,
                    content = cups.Where(c => user != null && c.Places.ContainsKey(user)).Select(c => new
                    {
                        tournament_id = c.E.tournament_id, tournament_name = c.E.name, game_type = c.E.game_type, ts_start = c.Start.ToString(), status = (int)c.Status,
                        win_place = c.Places[user], final_stage = c.Stages.FindLastIndex(s => s.Players.Contains(user)) + 1,
                        win_amount = c.Places[user] <= (c.E.prizes?.Count ?? 0) ? c.E.prizes[c.Places[user] - 1] : 0
                    }).ToList()
                });
        });
        app.MapPost("/api/service/client/get_tournament_game_history", (TournamentRequest r) =>
        {
            var user = state.Find(r.user_hash);
            lock (sync)
                return Results.Json(new
                {
                    success = user != null, code = user != null ? ResponseCodes.OK : ResponseCodes.USER_NOT_EXISTS,
                    content = cups.Where(c => c.E.tournament_id == r.tournament_id).SelectMany(c => c.Stages.SelectMany(s => s.Matches
                        .Where(m => m.First == user || m.Second == user).Select(m => new
                        {
                            game_id = m.Game.Id, stage_id = s.Number, status = m.Winner != null ? 2 : 1, ts_start = m.StartTime.ToString(),
                            match_score = m.Game.Table == null ? "" : m.Game.Table.G.matchData.firstPlayerPoints + ":" + m.Game.Table.G.matchData.secondPlayerPoints,
                            user_id_white = m.First.Id, user_id_black = m.Second.Id, winner_id = m.Winner?.Id ?? 0, initiator_id = m.First.Id
                        }))).ToList()
                });
        });
    }
}
