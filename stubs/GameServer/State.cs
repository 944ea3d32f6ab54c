// Stand-in for the game's server: its state, in memory, built from the clients' own requests
// and the operator's data file (data.json).
using System.Security.Cryptography;

namespace GameServer;

public record GoodsItem(long product_type, long product_id, int product_count, string product_expiry_date);

/// <summary>The operator's data file: its clubs, the starting money (and a status other than 2) of some phones, its tournaments and the news.</summary>
public record DataFile(List<ClubData> clubs, List<UserData> users, List<TournamentEntry> tournaments, List<NewsData> news);
public record ClubData(long club_id, string name, string info, int percent, bool subclub, List<string> agent_phones, long master_id);
public record UserData(string phone, float gold, float diamonds, List<object> subscriptions, int status = 2);

public class User
{
    public long Id;
    public string Hash;
    public string Phone;
    public string Name;
    public int Status = 2;
    public float Gold = 1000;
    public float Diamonds = 10;
    public string Avatar = "";
    public string Email = "";
    public bool EmailConfirmed;
    public DateTime LastLoginDay;
    public List<GoodsItem> Goods = new();
    public List<object> Subscriptions = new();

    public string Queue => "user-" + Id;

    /// <summary>Currency 1 is diamonds, 2 gold.</summary>
    public float Money(int currency) => currency == 1 ? Diamonds : Gold;
}

public class Club
{
    public long Id;
    public string Hash, Name, Info;
    public int Percent;
    public bool Subclub;
    /// <summary>The club this one is a sub-club of, 0 for none.</summary>
    public long MasterId;
    public Dictionary<long, ClubMember> Members = new();
    /// <summary>The phones whose users are the club's agents from their sign-up on.</summary>
    public List<string> AgentPhones = new();
    public List<ClubMessage> Messages = new();
}

/// <summary>Relation is "creator", "agent" or "user".</summary>
public class ClubMember
{
    public string Relation;
    public float Balance;
}

/// <summary>Type 1 is HighLow, 2 long and 3 short backgammon; Created is the NEW_GAME message.</summary>
public class Game
{
    public long Id;
    public int Type, Status, Currency;
    public float Rate;
    public string GameState = "OpponentWaiting";
    public bool Visible = true;
    public Message Created;
    public List<Participant> Participants = new();
    /// <summary>The backgammon game played at this table (type 2 or 3), made on its first message.</summary>
    public BackgammonTable Table;
    /// <summary>The HighLow game played at this table (type 1), made on its first message.</summary>
    public HighLowTable HighLow;
    /// <summary>The tournament of a tournament's game; null otherwise.</summary>
    public TournamentData Tournament;

    public User Creator => Participants[0].User;
}

public class Participant
{
    public User User;
    public string Nickname, Avatar;
    public bool Gamer, Initiator;
    public long ClubId;
    public float Balance;
}

public partial class ServerState
{
    public const float DailyGold = 100;
    public const float ClubPriceDiamonds = 100000;

    readonly object sync = new();
    readonly Dictionary<string, string> smsCodes = new();
    readonly Dictionary<string, User> usersByPhone = new();
    readonly Dictionary<string, User> usersByHash = new();
    readonly Dictionary<string, UserData> startMoney;
    readonly List<Club> clubs;
    readonly List<Game> games = new();
    readonly Dictionary<int, HashSet<User>> lobbyWatchers = new() { [1] = new(), [2] = new(), [3] = new() };
    long lastUserId, lastGameId;

    public ServerState(DataFile data)
    {
        startMoney = data.users.ToDictionary(u => u.phone);
        clubs = data.clubs.Select(c => new Club { Id = c.club_id, Name = c.name, Info = c.info, Percent = c.percent, Subclub = c.subclub, AgentPhones = c.agent_phones ?? new(), MasterId = c.master_id, Hash = NewHash() }).ToList();
    }

    static string NewHash() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

    /// <summary>Makes a new 4-digit code for the phone; it replaces any code sent before.</summary>
    public string SendCode(string phone)
    {
        lock (sync)
            return smsCodes[phone] = RandomNumberGenerator.GetInt32(10000).ToString("D4");
    }

    /// <summary>
    /// The user of that phone, made on its first activation; null when the code is not the one sent.
    /// A signed-in user's activation (the full registration) completes that user's registration:
    /// the phone becomes its own, with the full status.
    /// </summary>
    public User Activate(string phone, string code, string userHash)
    {
        lock (sync)
        {
            if (phone == null || !smsCodes.TryGetValue(phone, out var sent) || sent != code)
                return null;
            smsCodes.Remove(phone);
            if (!string.IsNullOrEmpty(userHash) && usersByHash.TryGetValue(userHash, out var registering)
                && (!usersByPhone.TryGetValue(phone, out var owner) || owner == registering))
            {
                usersByPhone.Remove(registering.Phone);
                (registering.Phone, registering.Status) = (phone, 2);
                return usersByPhone[phone] = registering;
            }
            if (!usersByPhone.TryGetValue(phone, out var user))
            {
                long id = ++lastUserId;
                user = new User { Id = id, Phone = phone, Name = "Player" + id, Hash = NewHash() };
                if (startMoney.TryGetValue(phone, out var money))
                    (user.Gold, user.Diamonds, user.Subscriptions, user.Status) = (money.gold, money.diamonds, money.subscriptions ?? new(), money.status);
                foreach (var club in clubs.Where(c => c.AgentPhones.Contains(phone)))
                    club.Members[user.Id] = new ClubMember { Relation = "agent" };
                usersByPhone[phone] = user;
                usersByHash[user.Hash] = user;
            }
            return user;
        }
    }

    /// <summary>
    /// A good the user of that phone has bought (type 1 a time bank; type 2 the random input, which
    /// expires in count days); false for an unknown phone. Only the tests' own call adds one: the
    /// server gives no goods.
    /// </summary>
    public bool AddGoods(string phone, long productType, int count)
    {
        lock (sync)
        {
            if (!usersByPhone.TryGetValue(phone, out var user))
                return false;
            user.Goods.Add(new GoodsItem(productType, productType, count, productType == 2 ? DateTimeOffset.UtcNow.AddDays(count).ToUnixTimeMilliseconds().ToString() : "0"));
            return true;
        }
    }

    public User Find(string hash)
    {
        lock (sync)
            return hash != null && usersByHash.TryGetValue(hash, out var user) ? user : null;
    }

    public List<User> Users()
    {
        lock (sync)
            return usersByHash.Values.ToList();
    }

    /// <summary>True on the user's first login of the calendar day, which adds the daily gold.</summary>
    public bool Login(User user)
    {
        lock (sync)
        {
            if (user.LastLoginDay == DateTime.Today)
                return false;
            user.LastLoginDay = DateTime.Today;
            user.Gold += DailyGold;
            return true;
        }
    }

    public List<(Club club, string relation)> ClubsOf(User user)
    {
        lock (sync)
            return clubs.Where(c => c.Members.ContainsKey(user.Id)).Select(c => (c, c.Members[user.Id].Relation)).ToList();
    }

    public int JoinClub(User user, long clubId, long agentId)
    {
        lock (sync)
        {
            var club = clubs.Find(c => c.Id == clubId);
            if (club == null)
                return ResponseCodes.CLUB_NOT_EXISTS;
            if (agentId != 0 && !(club.Members.TryGetValue(agentId, out var agent) && agent.Relation != "user"))
                return ResponseCodes.AGENT_NOT_EXISTS;
            if (club.Members.ContainsKey(user.Id))
                return ResponseCodes.DUPLICATE_CLUB_USER;
            club.Members[user.Id] = new ClubMember { Relation = "user" };
            return ResponseCodes.OK;
        }
    }

    public (int code, long clubId) CreateClub(User user, string name, string info)
    {
        lock (sync)
        {
            if (string.IsNullOrEmpty(name))
                return (ResponseCodes.EMPTY_CLUB_NAME, 0);
            if (clubs.Any(c => c.Members.TryGetValue(user.Id, out var m) && m.Relation == "creator"))
                return (ResponseCodes.CANNOT_CREATE_MORE_ONE_CLUB, 0);
            if (user.Diamonds < ClubPriceDiamonds)
                return (ResponseCodes.NO_FUNDS_CREATE_CLUB, 0);
            var club = new Club { Id = clubs.Select(c => c.Id).DefaultIfEmpty().Max() + 1, Name = name, Info = info, Hash = NewHash() };
            club.Members[user.Id] = new ClubMember { Relation = "creator" };
            clubs.Add(club);
            return (ResponseCodes.OK, club.Id);
        }
    }

    /// <summary>Null when no club has that hash; 0 for a user who is not a member.</summary>
    public float? Balance(User user, string clubHash)
    {
        lock (sync)
        {
            var club = clubs.Find(c => c.Hash == clubHash);
            return club == null ? null : club.Members.TryGetValue(user.Id, out var m) ? m.Balance : 0;
        }
    }

    /// <summary>The active games of the type; the user is sent the lobby updates of that type from now on.</summary>
    public List<Game> WatchLobby(User user, int type)
    {
        lock (sync)
        {
            lobbyWatchers[type].Add(user);
            return games.Where(g => g.Type == type && g.Status == 0).ToList();
        }
    }

    public List<User> LobbyWatchers(int type)
    {
        lock (sync)
            return lobbyWatchers[type].ToList();
    }

    /// <summary>Null when the rate is above the user's money in the game's currency.</summary>
    public Game CreateGame(User user, int type, Message m)
    {
        lock (sync)
        {
            var game = new Game { Type = type, Created = m, Rate = type == 1 ? m.bank : m.start_rate, Currency = type == 1 ? m.currencyCode : m.currency_code };
            if (game.Rate > user.Money(game.Currency))
                return null;
            game.Id = ++lastGameId;
            game.Participants.Add(NewParticipant(user, m, game, true, true));
            games.Add(game);
            return game;
        }
    }

    /// <summary>Adds the user to the game as its opponent (gamer) or as a spectator.</summary>
    public (int code, Game game) JoinGame(User user, int type, Message m, bool gamer)
    {
        lock (sync)
        {
            var game = games.Find(g => g.Id == m.game_id && g.Type == type);
            if (game == null)
                return (ResponseCodes.GAME_NOT_EXISTS, null);
            if (gamer && game.GameState != "OpponentWaiting")
                return (ResponseCodes.GAME_NOT_EXISTS_OR_STARTED, game);
            if (gamer && game.Creator == user)
                return (ResponseCodes.DUPLICATE_USER_IN_GAME, game);
            if (gamer && game.Rate > user.Money(game.Currency))
                return (ResponseCodes.NO_FUNDS, game);
            // The client's RabbitResponseCodesMessage tells 1049 as a private room.
            if (!gamer && game.Created.private_game)
                return (1049, game);
            if (gamer)
                game.GameState = "OpponentConfirmation";
            game.Participants.Add(NewParticipant(user, m, game, gamer, false));
            return (ResponseCodes.OK, game);
        }
    }

    static Participant NewParticipant(User user, Message m, Game game, bool gamer, bool initiator) =>
        new() { User = user, Nickname = m.nickname, Avatar = m.avatar, Gamer = gamer, Initiator = initiator, ClubId = m.club_id, Balance = user.Money(game.Currency) };

    /// <summary>The game, when the user created it and its opponent waits for confirmation; else null.</summary>
    public Game ConfirmPlayer(User user, int type, long gameId)
    {
        lock (sync)
        {
            var game = games.Find(g => g.Id == gameId && g.Type == type && g.GameState == "OpponentConfirmation" && g.Creator == user);
            if (game != null)
                game.GameState = type == 1 ? "OpponentRoll" : "FirstMoveDiceGeneration";
            return game;
        }
    }

    /// <summary>A tournament's game, made by the tournament with its players.</summary>
    public void AddGame(Game game)
    {
        lock (sync)
        {
            game.Id = ++lastGameId;
            games.Add(game);
        }
    }

    public Game FindGame(long id, int type)
    {
        lock (sync)
            return games.Find(g => g.Id == id && g.Type == type);
    }

    public List<Game> GamesOfType(int type)
    {
        lock (sync)
            return games.Where(g => g.Type == type).ToList();
    }

    /// <summary>A game the user plays that has not ended, for the login reply.</summary>
    public Game RunningGame(User user)
    {
        lock (sync)
            return games.LastOrDefault(g => g.Status == 0 && g.Participants.Any(p => p.Gamer && p.User == user));
    }

    public void Leave(Game game, User user)
    {
        lock (sync)
            game.Participants.RemoveAll(p => p.User == user);
    }

    /// <summary>A new game with the same settings and players, for a rematch.</summary>
    public Game Rematch(Game old)
    {
        lock (sync)
        {
            var game = new Game { Id = ++lastGameId, Type = old.Type, Created = old.Created, Rate = old.Rate, Currency = old.Currency, Visible = old.Visible, GameState = "StartingAfterRevenge" };
            foreach (var p in old.Participants.Where(p => p.Gamer))
                game.Participants.Add(new Participant { User = p.User, Nickname = p.Nickname, Avatar = p.Avatar, Gamer = true, Initiator = p.Initiator, ClubId = p.ClubId, Balance = p.User.Money(old.Currency) });
            games.Add(game);
            return game;
        }
    }

    /// <summary>The club's percent of the creator's club, as a fraction, on diamond games; 0 on gold.</summary>
    public float Commission(Game game)
    {
        lock (sync)
        {
            var club = clubs.Find(c => c.Id == game.Participants[0].ClubId);
            return game.Currency == 1 && club != null ? club.Percent / 100f : 0;
        }
    }

    /// <summary>The loser pays loss; the winner gets gain (loss less the commission).</summary>
    public void Pay(User loser, User winner, int currency, float loss, float gain)
    {
        lock (sync)
        {
            if (currency == 1)
            {
                loser.Diamonds -= loss;
                winner.Diamonds += gain;
            }
            else
            {
                loser.Gold -= loss;
                winner.Gold += gain;
            }
        }
    }
}
