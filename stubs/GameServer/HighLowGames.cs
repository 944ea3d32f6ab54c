// Part of the stand-in for the game's server: HighLow (game type 1, queue "incoming"). Holds each
// table's game as the client's GameController reads it. A move: the opponent of the mover rolls,
// the mover sets a rate and bets High or Low against that roll, rolls, and the result moves the
// money between the two amounts in the game; then the other player moves. Each roll comes from both
// players' commit and reveal (1019, 1001, 1002), through the client's own RngController.
using System.Globalization;
using HLGame = HighLowGame.Game;
using HLParticipant = HighLowGame.Participant;

namespace GameServer;

/// <summary>A table's game, one delayed step, and the players who were away when it ended.</summary>
public class HighLowTable : GameTable
{
    public HLGame G;
    public HashSet<long> Away = new();
}

public class HighLowGames : GameTables
{
    const long PingTimeout = 10000;

    public HighLowGames(ServerState state, Broker broker, Action<Game> updateLobby) : base(state, broker, updateLobby)
    {
    }

    /// <summary>The table's game, made on first use; its participants follow the lobby game's.</summary>
    HighLowTable Table(Game game)
    {
        game.HighLow ??= new HighLowTable
        {
            G = new HLGame
            {
                game_id = game.Id, status = 0, bank = game.Rate, numberOfMoves = game.Created.movesCount, initiatorId = game.Creator.Id, currency = game.Currency,
                commission = state.Commission(game), visible = game.Visible, gameState = game.GameState, firstPlayerSalt = "", secondPlayerSalt = "",
                participants = new(), gameRngData = new(), tournamentData = new(), tournamentPlayers = new()
            }
        };
        var g = game.HighLow.G;
        if (g.gameState == "OpponentWaiting" || g.gameState == "OpponentConfirmation")
            g.gameState = game.GameState;
        g.participants.RemoveAll(x => !game.Participants.Any(p => p.User.Id == x.user_id));
        foreach (var p in game.Participants)
        {
            var hp = g.participants.Find(x => x.user_id == p.User.Id);
            if (hp == null)
                g.participants.Add(hp = new HLParticipant { user_id = p.User.Id, nickname = p.Nickname, avatar = p.Avatar, gamer = p.Gamer, initiator = p.Initiator, club_id = p.ClubId, connected = true, lastPingTime = Now });
            hp.balance = p.User.Money(game.Currency);
        }
        return game.HighLow;
    }

    static User UserOf(Game game, bool initiator) => game.Participants.Find(p => p.Gamer && p.Initiator == initiator)?.User;

    void Send(User user, int action, bool success, int code, object content) =>
        broker.Publish(user.Queue, new { action_id = action, game_type = 1, current_server_time = Now, success, code, content });

    void SendAll(Game game, int action, object content)
    {
        foreach (var p in game.Participants)
            Send(p.User, action, true, ResponseCodes.OK, content);
    }

    /// <summary>The game to both players (1009, or another action with the game as content) and to the lobby.</summary>
    void Snapshot(Game game, int action = AMQPMessagesCodes.UPDATE_GAME)
    {
        var g = game.HighLow.G;
        foreach (var p in g.participants)
            p.balance = game.Participants.Find(x => x.User.Id == p.user_id).User.Money(game.Currency);
        game.GameState = g.gameState;
        game.Status = g.status;
        string json = UnityEngine.JsonUtility.ToJson(new HighLowGame.UpdateGameMessageData { action_id = action, game_type = 1, current_server_time = Now, content = g });
        foreach (var p in game.Participants)
            broker.PublishJson(p.User.Queue, json);
        updateLobby(game);
    }

    /// <summary>A new roll of the state's player: both players commit and then reveal their random strings.</summary>
    void Roll(Game game)
    {
        var g = game.HighLow.G;
        g.rngGenIndex++;
        g.firstPlayerRngHash = g.secondPlayerRngHash = "";
        Snapshot(game);
        foreach (var p in game.Participants.Where(p => p.Gamer))
            broker.Publish(p.User.Queue, new { action_id = AMQPMessagesCodes.SHOW_RNG_SLIDER, game_type = 1, current_server_time = Now, game_id = game.Id, code = g.rngGenIndex, content = 1f });
    }

    /// <summary>Once both salts are in, each player puts the bank into the game and the first move's roll starts.</summary>
    bool Start(Game game)
    {
        var g = game.HighLow.G;
        if (g.gameState != "OpponentRoll" || g.rngGenIndex != 0 || g.firstPlayerSalt == "" || g.secondPlayerSalt == "")
            return false;
        foreach (bool first in new[] { true, false })
            state.Pay(UserOf(game, first), UserOf(game, first), game.Currency, g.bank, 0);
        g.firstPlayerAmount = g.secondPlayerAmount = g.firstPlayerReservedAmount = g.secondPlayerReservedAmount = g.bank;
        g.firstPlayerIsMoving = true;
        Roll(game);
        return true;
    }

    static int Sum(int dice) => dice / 10 + dice % 10;

    void Rolled(Game game)
    {
        var g = game.HighLow.G;
        var r = g.gameRngData;
        bool opponentRoll = g.gameState == "OpponentRoll";
        var d = RngController.GetRNG(opponentRoll ? r.rng_string_ini_user_1 : r.rng_string_ini_user_2, opponentRoll ? r.rng_string_join_user_1 : r.rng_string_join_user_2);
        int dice = d[0] * 10 + d[1];
        // A roll of 2 or 12 to bet against, or a mover's sum equal to it, is rolled again.
        if (opponentRoll ? Sum(dice) == 2 || Sum(dice) == 12 : Sum(dice) == Sum(r.rng_result_1))
        {
            if (opponentRoll)
                r.rng_string_ini_user_1 = r.rng_string_join_user_1 = "";
            else
                r.rng_string_ini_user_2 = r.rng_string_join_user_2 = "";
            SendAll(game, AMQPMessagesCodes.REROLL, dice.ToString());
            Later(game, 4000, () => Roll(game));
            return;
        }
        if (opponentRoll)
        {
            r.rng_result_1 = dice;
            g.gameState = "Bet";
            // The rate is kept from the last move, within the bound that the client's slider gives the new mover.
            g.playerRate = Math.Min(g.playerRate, MaxRate(g, Sum(dice)));
            Snapshot(game);
            return;
        }
        r.rng_result_2 = dice;
        Result(game);
    }

    /// <summary>
    /// The largest rate the mover may set, by the client's rule (GameController.UpdateMaxSliderValue):
    /// within its amount, while a side's winning fits the opponent's amount, and within the bank.
    /// </summary>
    static float MaxRate(HLGame g, int sum)
    {
        float mover = g.firstPlayerIsMoving ? g.firstPlayerAmount : g.secondPlayerAmount;
        float opponent = g.firstPlayerIsMoving ? g.secondPlayerAmount : g.firstPlayerAmount;
        int bet = 1;
        float[] win;
        do
        {
            bet++;
            win = HighLowGame.GameController.CalculateWin(bet, sum);
        } while (bet <= mover && (win[0] <= opponent || win[1] <= opponent));
        return Math.Min(bet - 1, g.bank);
    }

    static float Charity(float amount, float commission) => commission > 0 ? Math.Max(0.01f, amount * commission) : 0;

    /// <summary>The mover wins the winning of its bet, or loses its rate, to the other player; the winner's gain less the charity.</summary>
    void Result(Game game)
    {
        var g = game.HighLow.G;
        int mover = Sum(g.gameRngData.rng_result_2), opponent = Sum(g.gameRngData.rng_result_1);
        bool moverWins = g.highSelected ? mover > opponent : mover < opponent;
        float moverChange = moverWins ? g.winning - Charity(g.winning, g.commission) : -g.playerRate;
        float opponentChange = moverWins ? -g.winning : g.playerRate - Charity(g.playerRate, g.commission);
        if (g.firstPlayerIsMoving)
        {
            g.firstPlayerAmount += moverChange;
            g.secondPlayerAmount += opponentChange;
        }
        else
        {
            g.secondPlayerAmount += moverChange;
            g.firstPlayerAmount += opponentChange;
        }
        var r = g.gameRngData;
        History.Round(game, new RoundRow(g.highSelected, r.rng_string_ini_user_1, r.rng_string_join_user_1, r.rng_string_ini_user_2, r.rng_string_join_user_2, "",
            r.rng_result_1, r.rng_result_2, g.firstPlayerIsMoving, g.firstPlayerIsMoving ? moverChange : opponentChange, g.firstPlayerIsMoving ? opponentChange : moverChange));
        bool last = g.currentMoveIndex + 1 >= g.numberOfMoves;
        // A player left with less than 1 cannot bet: it is asked to top up.
        g.gameState = !last && g.firstPlayerAmount < 1 ? "InitiatorReplenishment" : !last && g.secondPlayerAmount < 1 ? "JoinReplenishment" : "Result";
        Snapshot(game);
        if (g.gameState == "Result")
            Later(game, 5000, () => NextMove(game));
        else
            Later(game, 40000, () => End(game, g.gameState == "InitiatorReplenishment" ? HighLowEndGameReason.FIRST_PLAYER_OUT_OF_MONEY : HighLowEndGameReason.SECOND_PLAYER_OUT_OF_MONEY));
    }

    void NextMove(Game game)
    {
        var g = game.HighLow.G;
        if (++g.currentMoveIndex >= g.numberOfMoves)
        {
            End(game, HighLowEndGameReason.OUT_OF_MOVES);
            return;
        }
        g.firstPlayerIsMoving = !g.firstPlayerIsMoving;
        g.gameState = "OpponentRoll";
        g.winning = 0;
        g.highSelected = false;
        g.gameRngData = new HighLowGame.GameRngData();
        Roll(game);
    }

    /// <summary>
    /// Ends the game: each player gets back its amount in the game (reason 0 cancels a game that
    /// has not started). The game goes to both players, then END_GAME (4).
    /// </summary>
    void End(Game game, int reason)
    {
        var g = game.HighLow.G;
        game.HighLow.Due = null;
        if (g.status != 0)
            return;
        if (g.rngGenIndex > 0)
        {
            state.Pay(UserOf(game, true), UserOf(game, true), game.Currency, 0, g.firstPlayerAmount);
            state.Pay(UserOf(game, false), UserOf(game, false), game.Currency, 0, g.secondPlayerAmount);
        }
        float first = g.firstPlayerAmount - g.firstPlayerReservedAmount, second = g.secondPlayerAmount - g.secondPlayerReservedAmount;
        foreach (var p in g.participants.Where(p => p.gamer))
            p.winner = reason != 0 && (p.initiator ? first > second : second >= first);
        foreach (var p in g.participants.Where(p => p.gamer && !p.connected))
            game.HighLow.Away.Add(p.user_id);
        g.status = reason == 0 ? 2 : 1;
        g.endGameReason = reason;
        if (reason != 0)
        {
            History.Ended(game, first, second, first > second, reason);
            state.Played(game, UserOf(game, first > second), UserOf(game, first <= second), -Math.Min(first, second), Math.Max(first, second));
        }
        g.gameState = "GameEnded";
        Snapshot(game);
        Snapshot(game, AMQPMessagesCodes.END_GAME);
    }

    void Later(Game game, long ms, Action action) => Later(game.HighLow, ms, action);

    /// <summary>After the initiator confirmed the opponent (1012), the game starts once both salts are in.</summary>
    public void Confirmed(Game game)
    {
        lock (sync)
        {
            Table(game);
            if (!Start(game))
                Snapshot(game);
        }
    }

    /// <summary>The game of a HighLow message from one of its participants; false when it is not such a message.</summary>
    public bool Handle(User user, Message m)
    {
        lock (sync)
        {
            var game = state.FindGame(m.game_id, 1);
            if (game == null || !game.Participants.Any(x => x.User == user))
                return false;
            var g = Table(game).G;
            var p = g.participants.Find(x => x.user_id == user.Id);
            bool first = p.initiator;
            bool mover = p.gamer && first == g.firstPlayerIsMoving;
            p.lastPingTime = Now;
            if (!p.connected)
            {
                p.connected = true;
                if (g.status == 0)
                    Snapshot(game);
            }
            var r = g.gameRngData;
            switch (m.action_id)
            {
                case AMQPMessagesCodes.PLAYER_IN_GAME:
                    if (!string.IsNullOrEmpty(m.content) && g.rngGenIndex == 0)
                    {
                        if (first)
                            g.firstPlayerSalt = m.content;
                        else
                            g.secondPlayerSalt = m.content;
                    }
                    if (!Start(game))
                        Snapshot(game);
                    break;
                case AMQPMessagesCodes.PING:
                    // A player who was away when the game ended is told by its next ping.
                    bool ended = g.status != 0 && game.HighLow.Away.Remove(user.Id);
                    Send(user, m.action_id, !ended, ResponseCodes.OK, ended ? (p.winner ? "true" : "false") : "");
                    break;
                case AMQPMessagesCodes.DECLINE_PLAYER:
                    var joiner = game.Participants.Find(x => x.Gamer && !x.Initiator);
                    if (!first || g.gameState != "OpponentConfirmation" || joiner == null)
                        break;
                    Send(joiner.User, AMQPMessagesCodes.DECLINE_PLAYER, true, ResponseCodes.OK, "");
                    state.Leave(game, joiner.User);
                    game.GameState = g.gameState = "OpponentWaiting";
                    g.secondPlayerSalt = "";
                    Table(game);
                    Snapshot(game);
                    break;
                case AMQPMessagesCodes.SEND_PLAYER_RNG_HASH:
                    if (!p.gamer || g.status != 0 || m.code != g.rngGenIndex || string.IsNullOrEmpty(m.content) || (first ? g.firstPlayerRngHash : g.secondPlayerRngHash) != "")
                        break;
                    if (first)
                        g.firstPlayerRngHash = m.content;
                    else
                        g.secondPlayerRngHash = m.content;
                    Snapshot(game);
                    break;
                case AMQPMessagesCodes.SEND_PLAYER_RNG_NUBMER:
                    bool opponentRoll = g.gameState == "OpponentRoll";
                    if (!p.gamer || g.status != 0 || m.code != g.rngGenIndex || g.firstPlayerRngHash == "" || g.secondPlayerRngHash == ""
                        || !opponentRoll && g.gameState != "MovingPlayerRoll")
                        break;
                    if (BackgammonGames.HashFor(m.content ?? "", g.firstPlayerSalt + g.secondPlayerSalt) != (first ? g.firstPlayerRngHash : g.secondPlayerRngHash))
                    {
                        Send(user, AMQPMessagesCodes.RNG_ERROR, false, 0, "");
                        Roll(game);
                        break;
                    }
                    if (first && opponentRoll)
                        r.rng_string_ini_user_1 = m.content;
                    else if (opponentRoll)
                        r.rng_string_join_user_1 = m.content;
                    else if (first)
                        r.rng_string_ini_user_2 = m.content;
                    else
                        r.rng_string_join_user_2 = m.content;
                    if (opponentRoll ? r.rng_string_ini_user_1 != "" && r.rng_string_join_user_1 != "" : r.rng_string_ini_user_2 != "" && r.rng_string_join_user_2 != "")
                        Rolled(game);
                    else
                        Snapshot(game);
                    break;
                case AMQPMessagesCodes.PLAYER_RATE:
                    if (mover && g.status == 0 && g.gameState == "Bet" && float.TryParse(m.content, NumberStyles.Float, CultureInfo.InvariantCulture, out float rate))
                    {
                        g.playerRate = rate;
                        Send(UserOf(game, !first), m.action_id, true, ResponseCodes.OK, rate);
                    }
                    break;
                case AMQPMessagesCodes.PLAYER_BET:
                    if (!mover || g.status != 0 || g.gameState != "Bet" || m.rate < 1)
                        break;
                    float winning = HighLowGame.GameController.CalculateWin(m.rate, Sum(r.rng_result_1))[m.highSelected ? 1 : 0];
                    // The bet fits the mover's amount, and its winning the opponent's amount and the bank.
                    if (m.rate > (first ? g.firstPlayerAmount : g.secondPlayerAmount) || winning > (first ? g.secondPlayerAmount : g.firstPlayerAmount) || winning > g.bank)
                        break;
                    g.playerRate = m.rate;
                    g.highSelected = m.highSelected;
                    g.winning = winning;
                    g.gameState = "MovingPlayerRoll";
                    Roll(game);
                    break;
                case AMQPMessagesCodes.ADD_MONEY_REQUEST:
                    Send(user, m.action_id, true, ResponseCodes.OK, user.Money(game.Currency));
                    break;
                case AMQPMessagesCodes.ADD_MONEY:
                    float amount = first ? g.firstPlayerAmount : g.secondPlayerAmount;
                    if (!p.gamer || g.status != 0 || !float.TryParse(m.content, NumberStyles.Float, CultureInfo.InvariantCulture, out float add))
                        break;
                    add = Math.Min(Math.Min(add, user.Money(game.Currency)), g.bank - amount);
                    if (add <= 0)
                        break;
                    state.Pay(user, user, game.Currency, add, 0);
                    if (first)
                    {
                        g.firstPlayerAmount += add;
                        g.firstPlayerReservedAmount += add;
                    }
                    else
                    {
                        g.secondPlayerAmount += add;
                        g.secondPlayerReservedAmount += add;
                    }
                    Snapshot(game, AMQPMessagesCodes.ADD_MONEY);
                    if (g.gameState == (first ? "InitiatorReplenishment" : "JoinReplenishment"))
                    {
                        game.HighLow.Due = null;
                        NextMove(game);
                    }
                    break;
                case AMQPMessagesCodes.ADD_MONEY_DECLINE:
                    if (g.status == 0 && g.gameState == (first ? "InitiatorReplenishment" : "JoinReplenishment"))
                        End(game, first ? HighLowEndGameReason.FIRST_PLAYER_OUT_OF_MONEY : HighLowEndGameReason.SECOND_PLAYER_OUT_OF_MONEY);
                    break;
                case AMQPMessagesCodes.FORCE_END_GAME:
                case AMQPMessagesCodes.WAIT_PLAYER_TIMER_EXPIRE:
                    // The player who leaves, or the opponent who did not come back, loses its amount in the game to the other.
                    bool leaverFirst = m.action_id == AMQPMessagesCodes.FORCE_END_GAME ? first : !first;
                    if (!p.gamer || g.status != 0 || m.action_id == AMQPMessagesCodes.WAIT_PLAYER_TIMER_EXPIRE && g.participants.Find(x => x.gamer && x.initiator == leaverFirst)?.connected != false)
                        break;
                    if (g.rngGenIndex == 0)
                    {
                        End(game, HighLowEndGameReason.CANCEL_BY_INITIATOR);
                        break;
                    }
                    if (leaverFirst)
                    {
                        g.secondPlayerAmount += g.firstPlayerAmount;
                        g.firstPlayerAmount = 0;
                    }
                    else
                    {
                        g.firstPlayerAmount += g.secondPlayerAmount;
                        g.secondPlayerAmount = 0;
                    }
                    End(game, leaverFirst ? HighLowEndGameReason.FIRST_PLAYER_LEFT_GAME : HighLowEndGameReason.SECOND_PLAYER_LEFT_GAME);
                    break;
                case AMQPMessagesCodes.REVENGE_REQUEST:
                    var other = g.participants.Find(x => x.gamer && x.initiator != first);
                    if (!p.gamer || g.status != 1 || g.gameState != "GameEnded")
                        break;
                    int refusal = RevengeRefusal(game, other?.connected == true);
                    if (refusal != ResponseCodes.OK)
                        Send(user, m.action_id, false, refusal, "");
                    else
                    {
                        g.gameState = first ? "InitiatorRevenge" : "JoinRevenge";
                        Snapshot(game);
                    }
                    break;
                case AMQPMessagesCodes.REVENGE_CONFIRM:
                case AMQPMessagesCodes.REVENGE_DECLINE:
                    if (!p.gamer || g.status != 1 || g.gameState != (first ? "JoinRevenge" : "InitiatorRevenge"))
                        break;
                    g.gameState = "GameEnded";
                    if (m.action_id == AMQPMessagesCodes.REVENGE_DECLINE)
                    {
                        Snapshot(game);
                        break;
                    }
                    var next = state.Rematch(game);
                    next.GameState = "OpponentRoll";
                    Table(next);
                    foreach (var x in next.Participants)
                        Send(x.User, m.action_id, true, ResponseCodes.OK, next.Id.ToString());
                    break;
                default:
                    return false;
            }
            return true;
        }
    }

    protected override void Tick()
    {
        lock (sync)
        {
            foreach (var game in state.GamesOfType(1).Where(x => x.HighLow != null))
            {
                try
                {
                    var t = game.HighLow;
                    RunDue(t);
                    var lost = t.G.participants.Where(x => x.connected && Now - x.lastPingTime > PingTimeout).ToList();
                    lost.ForEach(x => x.connected = false);
                    if (lost.Count > 0 && t.G.status == 0)
                        Snapshot(game);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"HighLow game {game.Id} tick failed: {e.Message}");
                }
            }
        }
    }
}
