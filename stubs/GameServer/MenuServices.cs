// Part of the stand-in for the game's server: the main menu's services (news from the data file, the
// profile's name, avatar and e-mail, pushes) and the game history, kept from the games the tables
// played. E-mails and pushes are printed to the log; pictures are served under /photos/.
using System.Globalization;

namespace GameServer;

public record NewsData(long id, string news_head, string news_text, string news_picture);

/// <summary>One line of a backgammon game's moves: the dice (0 for the end of a match's game, whose score the lines hold) and each player's moves.</summary>
public record MoveRow(int result, string ts, string line_f, string line_s);

/// <summary>One round of a HighLow game, as the history lists it.</summary>
public record RoundRow(bool high_bet, string rng_string_ini_user_1, string rng_string_join_user_1, string rng_string_ini_user_2, string rng_string_join_user_2,
    string ts_end, int rng_result_1, int rng_result_2, bool ini_player_moving, float amount_ini_user, float amount_join_user);

/// <summary>A game that has ended: its players (the initiator first), what each won or lost, and its match scores.</summary>
public class EndedGame
{
    public Game Game;
    public User[] Players;
    public float[] Amounts;
    public bool[] Winners;
    public long TsEnd;
    public int EndReason;
    public List<string> Scores = new();
}

static class History
{
    static readonly object sync = new();
    static readonly List<EndedGame> played = new();
    static readonly Dictionary<long, List<MoveRow>> moves = new();
    static readonly Dictionary<long, List<RoundRow>> rounds = new();

    static string Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();

    public static void Move(Game game, int result, string firstMoves, string secondMoves)
    {
        lock (sync)
            Rows(moves, game.Id).Add(new MoveRow(result, Now, firstMoves, secondMoves));
    }

    public static void Round(Game game, RoundRow row)
    {
        lock (sync)
            Rows(rounds, game.Id).Add(row with { ts_end = Now });
    }

    static List<T> Rows<T>(Dictionary<long, List<T>> rows, long id) => rows.TryGetValue(id, out var list) ? list : rows[id] = new List<T>();

    /// <summary>The game's end: the initiator's and the joiner's changes of money and who won.</summary>
    public static void Ended(Game game, float initiatorAmount, float joinerAmount, bool initiatorWins, int reason, List<string> scores = null)
    {
        var players = game.Participants.Where(p => p.Gamer).OrderBy(p => !p.Initiator).Select(p => p.User).ToArray();
        lock (sync)
            played.Add(new EndedGame
            {
                Game = game, Players = players, Amounts = new[] { initiatorAmount, joinerAmount }, Winners = new[] { initiatorWins, !initiatorWins },
                TsEnd = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), EndReason = reason, Scores = scores ?? new()
            });
    }

    /// <summary>The user's games of that kind (HighLow or backgammon) that ended between the dates ("dd.MM.yyyy", both days included).</summary>
    static List<EndedGame> GamesOf(User user, bool highLow, Request r)
    {
        long from = Day(r.date_start, 0), to = Day(r.date_end, 1);
        lock (sync)
            return played.Where(p => p.Players.Contains(user) && (p.Game.Type == 1) == highLow && p.TsEnd >= from && p.TsEnd < to).ToList();
    }

    static long Day(string date, int days) => DateTime.TryParseExact(date, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var day)
        ? new DateTimeOffset(day.AddDays(days)).ToUnixTimeMilliseconds() : days == 0 ? 0 : long.MaxValue;

    static object BackgammonRow(EndedGame p, User user)
    {
        int me = Array.IndexOf(p.Players, user);
        return new
        {
            email_confirmed = user.EmailConfirmed, game_type = p.Game.Type, game_id = p.Game.Id, user_id = p.Players[1 - me].Id, amount_user = p.Amounts[me],
            winner = p.Winners[me], status = 1, ts_end = p.TsEnd.ToString(), match_score = string.Join(";", p.Scores)
        };
    }

    public delegate void MapUserPost(string path, Func<HttpRequest, Request, User, IResult> handle, string prefix = "/api/service/client/");
    public delegate IResult Reply(HttpRequest http, Request request, bool success, int code, object content);

    public static void Map(WebApplication app, ServerState state, List<NewsData> news, MapUserPost mapUserPost, Reply reply)
    {
        var files = new Dictionary<string, byte[]>();
        var emailCodes = new Dictionary<string, User>();
        var photos = Path.Combine(AppContext.BaseDirectory, "photos");

        // A page of news after the cursor id (0: from the first), or with count 1 the news of that id.
        mapUserPost("get_news", (http, r, user) =>
        {
            var page = r.count == 1 ? news.Where(n => n.id == r.id) : news.SkipWhile(n => r.id != 0 && n.id != r.id).Skip(r.id == 0 ? 0 : 1).Take(r.count);
            return reply(http, r, true, ResponseCodes.OK, page.ToList());
        });

        mapUserPost("rename", (http, r, user) =>
        {
            if (string.IsNullOrEmpty(r.user_name))
                return reply(http, r, false, ResponseCodes.EMPTY_USER_NAME, "");
            user.Name = r.user_name;
            return reply(http, r, true, ResponseCodes.OK, "");
        });

        // A form with user_hash and the file: the file is kept and served under the returned name.
        app.MapPost("/api/service/client/upload_avatar", async (HttpRequest http) =>
        {
            var form = await http.ReadFormAsync();
            var r = new Request(form["user_hash"], null, null, null, 0, 0, null, null, null);
            var user = state.Find(r.user_hash);
            var file = form.Files.GetFile("file");
            if (user == null || file == null || file.Length == 0)
                return reply(http, r, false, user == null ? ResponseCodes.USER_NOT_EXISTS : ResponseCodes.EMPTY_FILE, "");
            using var bytes = new MemoryStream();
            await file.CopyToAsync(bytes);
            string name = "avatar" + user.Id + "_" + Now + ".jpg";
            lock (files)
                files[name] = bytes.ToArray();
            user.Avatar = name;
            return reply(http, r, true, ResponseCodes.OK, name);
        }).DisableAntiforgery();

        app.MapGet("/photos/{name}", (string name) =>
        {
            lock (files)
                if (files.TryGetValue(name, out var uploaded))
                    return Results.Bytes(uploaded, "image/jpeg");
            var file = Path.Combine(photos, Path.GetFileName(name));
            return File.Exists(file) ? Results.File(file, "image/png") : Results.NotFound();
        });

        // The confirmation is "mailed" to the log; following its link confirms the e-mail.
        mapUserPost("confirm_email", (http, r, user) =>
        {
            if (string.IsNullOrEmpty(r.email) || !r.email.Contains('@'))
                return reply(http, r, false, ResponseCodes.WRONG_EMAIL, "");
            string code = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
            lock (emailCodes)
                emailCodes[code] = user;
            user.Email = r.email;
            user.EmailConfirmed = false;
            Console.WriteLine($"E-mail to {r.email}: confirm at {http.Scheme}://{http.Host}/confirm_email/{code}");
            return reply(http, r, true, ResponseCodes.OK, "");
        });

        app.MapGet("/confirm_email/{code}", (string code) =>
        {
            User user;
            lock (emailCodes)
                if (!emailCodes.Remove(code, out user))
                    return Results.NotFound();
            user.EmailConfirmed = true;
            Console.WriteLine($"E-mail {user.Email} confirmed");
            return Results.Text("E-mail confirmed");
        });

        mapUserPost("send_push_message", (http, r, user) =>
        {
            Console.WriteLine($"Push to user {user.Id}: {r.subject}: {r.message}");
            return reply(http, r, true, ResponseCodes.OK, "");
        });

        // The game's moves or rounds are mailed (printed) to a confirmed e-mail only.
        mapUserPost("send_game_data_to_email", (http, r, user) =>
        {
            if (!user.EmailConfirmed)
                return reply(http, r, false, ResponseCodes.WRONG_EMAIL, "");
            EndedGame game;
            lock (sync)
                game = played.Find(p => p.Game.Id == r.game_id && p.Game.Type == r.game_type && p.Players.Contains(user));
            if (game == null)
                return reply(http, r, false, ResponseCodes.GAME_NOT_EXISTS, "");
            lock (sync)
                Console.WriteLine($"E-mail to {user.Email}: log of game {r.game_id}\n" + string.Join("\n", r.game_type == 1
                    ? Rows(rounds, r.game_id).Select(x => $"{x.rng_result_1} {x.rng_result_2} {(x.high_bet ? "hi" : "lo")} {x.amount_ini_user} {x.amount_join_user}")
                    : Rows(moves, r.game_id).Select(x => $"{x.result} {x.line_f} | {x.line_s}")));
            return reply(http, r, true, ResponseCodes.OK, "");
        });

        // Diamond backgammon games, gold backgammon games, and the HighLow games of both currencies, newest first.
        mapUserPost("get_game_history", (http, r, user) =>
            reply(http, r, true, ResponseCodes.OK, GamesOf(user, false, r).Where(p => p.Game.Currency == 1).Select(p => BackgammonRow(p, user)).Reverse().ToList()));
        mapUserPost("get_game_history", (http, r, user) =>
            reply(http, r, true, ResponseCodes.OK, GamesOf(user, false, r).Where(p => p.Game.Currency == 2).Select(p => BackgammonRow(p, user)).Reverse().ToList()), "/api/service/gold/");
        mapUserPost("get_games_list", (http, r, user) =>
            reply(http, r, true, ResponseCodes.OK, GamesOf(user, true, r).Select(p => new
            {
                id = p.Game.Id, bank = p.Game.Rate, status = 1, ini_user_id = p.Players[0].Id, join_user_id = p.Players[1].Id, ts_end = p.TsEnd.ToString(),
                amount_ini_user = p.Amounts[0], amount_join_user = p.Amounts[1], currency = p.Game.Currency, end_game_reason = p.EndReason, email_confirmed = user.EmailConfirmed
            }).Reverse().ToList()), "/api/service/ralvevex/");

        IResult GameRows<T>(HttpRequest http, Request r, User user, Dictionary<long, List<T>> rows)
        {
            lock (sync)
                return played.Any(p => p.Game.Id == r.game_id && p.Players.Contains(user))
                    ? reply(http, r, true, ResponseCodes.OK, Rows(rows, r.game_id).ToList())
                    : reply(http, r, false, ResponseCodes.GAME_NOT_EXISTS, "");
        }
        mapUserPost("get_game_transactions", (http, r, user) => GameRows(http, r, user, rounds), "/api/service/ralvevex/");
        mapUserPost("get_moves_list", (http, r, user) => GameRows(http, r, user, moves), "/api/service/rng/");
        mapUserPost("get_moves_list", (http, r, user) => GameRows(http, r, user, moves), "/api/service/gold/");
    }
}
