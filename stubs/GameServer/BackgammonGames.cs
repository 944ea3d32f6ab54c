// Part of the stand-in for the game's server: short backgammon (game type 3, queue "incoming-sb") and
// long backgammon (game type 2, queue "incoming-lb"). Holds each table's game, applies what the two
// players ask for with the client's own rules, and sends the snapshots (1009) to the players and the
// connected spectators. The dice come
// from the players' own commit and reveal (1019, 1001, 1002), as the client's RNG checker verifies them.
using LongBackgammon;
using ShortBackgammon;
using SbParticipant = ShortBackgammon.Participant;

namespace GameServer;

/// <summary>A table's game, the boards and dice before each move of the turn (for undo), and one delayed step.</summary>
public class BackgammonTable : GameTable
{
    public BackgammonGame G;
    public List<(BackgammonBoardData board, int dice)> Undo = new();
    /// <summary>For the history: the turn's dice and moves (one entry a move, as undo takes them back), and a match's game scores.</summary>
    public int TurnDice;
    public List<string> TurnMoves = new();
    public List<string> Scores = new();

    public bool Long => G is LongBackgammonGame;

    public BackgammonBoardData Board
    {
        get => G is LongBackgammonGame l ? l.boardData : ((ShortBackgammonGame)G).boardData;
        set
        {
            if (G is LongBackgammonGame l)
                l.boardData = (LongBackgammonBoardData)value;
            else
                ((ShortBackgammonGame)G).boardData = (ShortBackgammonBoardData)value;
        }
    }

    public BackgammonBoardData CopyBoard() => Board is LongBackgammonBoardData l ? l.Copy() : ((ShortBackgammonBoardData)Board).Copy();
}

public class BackgammonGames : GameTables
{
    /// <summary>Milliseconds: a move, each player's time bank, a bought time bank, and the silence that counts as a disconnect.</summary>
    public const long MoveTime = 30000, TimeBank = 60000, BoughtTime = 20000, PingTimeout = 10000;

    public BackgammonGames(ServerState state, Broker broker, Action<Game> updateLobby) : base(state, broker, updateLobby)
    {
    }

    static readonly string[] Rolling = { "FirstMoveDiceGeneration", "DiceGeneration" };

    /// <summary>
    /// The standard start. Short: colour 0 (the initiator) moves from cell 0 to 23, colour 1 from 23 to 0.
    /// Long: both go the same way round from their heads, colour 0 from cell 0 to 23, colour 1 from 12 to 11.
    /// </summary>
    static BackgammonBoardData StartBoard(bool isLong)
    {
        BackgammonBoardData b = isLong ? new LongBackgammonBoardData { firstPlayerHeadIndex = 0, secondPlayerHeadIndex = 12 } : new ShortBackgammonBoardData();
        b.chipsData = new();
        b.cellsData = Enumerable.Range(0, 24).Select(i => new CellData(i, new List<int>())).ToList();
        b.firstPlayerCellsIndicesOrder = Enumerable.Range(0, 24).ToArray();
        b.secondPlayerCellsIndicesOrder = isLong ? Enumerable.Range(12, 12).Concat(Enumerable.Range(0, 12)).ToArray() : Enumerable.Range(0, 24).Reverse().ToArray();
        b.firstPlayerHouseIndices = new[] { 18, 19, 20, 21, 22, 23 };
        b.secondPlayerHouseIndices = isLong ? new[] { 6, 7, 8, 9, 10, 11 } : new[] { 5, 4, 3, 2, 1, 0 };
        int chip = 0;
        var start = isLong ? new[] { (0, 0, 15), (1, 12, 15) }
            : new[] { (0, 0, 2), (0, 11, 5), (0, 16, 3), (0, 18, 5), (1, 23, 2), (1, 12, 5), (1, 7, 3), (1, 5, 5) };
        foreach (var (color, cell, count) in start)
            for (int i = 0; i < count; i++)
            {
                b.chipsData.Add(new ChipData { chipIndex = chip, chipColor = color, cellIndex = cell });
                b.cellsData[cell].chips.Add(chip++);
            }
        return b;
    }

    T NewGame<T>(Game game) where T : BackgammonGame, new()
    {
        var m = game.Created;
        return new T
        {
            game_id = game.Id, status = 0, gameState = game.GameState, startRate = game.Rate, rateFactor = 1, maxRateFactor = Math.Max(1, m.max_rate_factor),
            currency = game.Currency, initiatorId = game.Creator.Id, privateGame = m.private_game, visible = game.Visible, jacobyRule = m.jacoby_rule,
            beaverRule = m.beaver_rule, autoDoubleRule = m.auto_double_rule, matchData = new MatchData { maxPoints = m.points }, moveTime = MoveTime,
            gameTimeBank = TimeBank, commission = state.Commission(game), participants = new(), tournamentPlayers = new(), tournamentData = game.Tournament ?? new(),
            gameRngData = new(), firstPlayerSalt = "", secondPlayerSalt = ""
        };
    }

    /// <summary>The table's game, made on first use; its participants follow the lobby game's.</summary>
    BackgammonTable Table(Game game)
    {
        if (game.Table == null)
        {
            game.Table = new BackgammonTable { G = game.Type == 2 ? NewGame<LongBackgammonGame>(game) : NewGame<ShortBackgammonGame>(game) };
            game.Table.Board = StartBoard(game.Type == 2);
        }
        var g = game.Table.G;
        if (g.gameState == "OpponentWaiting" || g.gameState == "OpponentConfirmation")
            g.gameState = game.GameState;
        g.participants.RemoveAll(x => !game.Participants.Any(p => p.User.Id == x.user_id));
        foreach (var p in game.Participants)
        {
            var sp = g.participants.Find(x => x.user_id == p.User.Id);
            if (sp == null)
                g.participants.Add(sp = new SbParticipant { user_id = p.User.Id, nickname = p.Nickname, avatar = p.Avatar, gamer = p.Gamer, initiator = p.Initiator, club_id = p.ClubId, gameTimeBank = TimeBank, lastPingTime = Now });
            sp.balance = p.User.Money(game.Currency);
        }
        return game.Table;
    }

    static SbParticipant Gamer(BackgammonGame g, bool first) => g.participants.Find(p => p.gamer && p.initiator == first);

    static User UserOf(Game game, SbParticipant p) => game.Participants.Find(x => x.User.Id == p.user_id)?.User;

    void Send(Game game, User user, int action, bool success, int code, string content) =>
        broker.Publish(user.Queue, new { action_id = action, game_type = game.Type, current_server_time = Now, game_id = game.Id, success, code, content });

    void SendAll(Game game, int action, string content)
    {
        foreach (var p in game.Participants)
            Send(game, p.User, action, true, ResponseCodes.OK, content);
    }

    void Snapshot(Game game)
    {
        var t = game.Table;
        var g = t.G;
        g.undoAvailable = g.gameState == "PlayerMove" && t.Undo.Count > 0;
        g.currentServerTime = Now;
        game.GameState = g.gameState;
        game.Status = g.status;
        string json = UnityEngine.JsonUtility.ToJson(g is LongBackgammonGame l
            ? new UpdateLongGameMessageData { action_id = AMQPMessagesCodes.UPDATE_GAME, game_type = game.Type, current_server_time = g.currentServerTime, content = l }
            : new UpdateShortGameMessageData { action_id = AMQPMessagesCodes.UPDATE_GAME, game_type = game.Type, current_server_time = g.currentServerTime, content = (ShortBackgammonGame)g });
        foreach (var p in game.Participants)
            if (p.Gamer || g.participants.Find(x => x.user_id == p.User.Id)?.connected == true)
                broker.PublishJson(p.User.Queue, json);
    }

    void AskRng(Game game)
    {
        var g = game.Table.G;
        foreach (var p in g.participants.Where(p => p.gamer && (p.initiator ? g.firstPlayerRngHash : g.secondPlayerRngHash) == ""))
            broker.Publish(UserOf(game, p).Queue, new { action_id = AMQPMessagesCodes.SHOW_RNG_SLIDER, game_type = game.Type, current_server_time = Now, game_id = game.Id, code = g.rngGenIndex, content = 1f });
    }

    /// <summary>A new roll: both players commit (1001) and then reveal (1002) their random strings.</summary>
    void Roll(Game game, bool firstRoll)
    {
        var g = game.Table.G;
        g.rngGenIndex++;
        g.firstPlayerRngHash = g.secondPlayerRngHash = "";
        g.gameRngData = new GameRngData();
        g.diceNumbers = 0;
        g.gameState = firstRoll ? "FirstMoveDiceGeneration" : "DiceGeneration";
        game.Table.Undo.Clear();
        Snapshot(game);
        AskRng(game);
    }

    bool Start(Game game)
    {
        var g = game.Table.G;
        bool waiting = g.gameState == "StartingAfterRevenge" || g.gameState == "FirstMoveDiceGeneration" && g.rngGenIndex == 0;
        if (!waiting || g.firstPlayerSalt == "" || g.secondPlayerSalt == "")
            return false;
        Roll(game, true);
        return true;
    }

    /// <summary>The commitment to a random string: the client's RngController.HashForSecretString with the game's salt.</summary>
    public static string HashFor(string secret, string salt)
    {
        string result = RngController.Hash256(secret + salt);
        for (int i = 0; i < 64; i++)
            result = RngController.Hash256(result + secret + salt);
        return result;
    }

    void Rolled(Game game)
    {
        var g = game.Table.G;
        var d = RngController.GetRNG(g.gameRngData.rng_string_ini_user, g.gameRngData.rng_string_join_user);
        g.gameRngData.rng_result = d[0] * 10 + d[1];
        if (g.gameState == "FirstMoveDiceGeneration")
        {
            if (d[0] == d[1])
            {
                Snapshot(game);
                SendAll(game, AMQPMessagesCodes.REROLL, g.gameRngData.rng_result.ToString());
                if (g.autoDoubleRule && !g.autoDoubleWasUsed && g.rateFactor * 2 <= g.maxRateFactor)
                {
                    g.rateFactor *= 2;
                    g.autoDoubleWasUsed = true;
                }
                Later(game, 1500, () => Roll(game, true));
                return;
            }
            g.firstPlayerIsMoving = d[0] > d[1];
        }
        g.diceNumbers = d[0] == d[1] ? d[0] * 1111 : d[0] * 10 + d[1];
        game.Table.TurnDice = d[0] * 10 + d[1];
        if (g is LongBackgammonGame lg)
        {
            // A player's first roll of double three, four or six may take two chips off the head.
            var lb = lg.boardData;
            lb.twoChipsCanBeMovingFromHead = (g.firstPlayerIsMoving ? lb.firstPlayerMovesCount : lb.secondPlayerMovesCount) == 0 && d[0] == d[1] && d[0] is 3 or 4 or 6;
        }
        g.gameState = "PlayerMove";
        Gamer(g, g.firstPlayerIsMoving).moveEndTime = Now + MoveTime;
        Snapshot(game);
        if (Chains(g).Count == 0)
        {
            SendAll(game, AMQPMessagesCodes.NO_MOVES_MESSAGE, "");
            int index = g.rngGenIndex;
            Later(game, 2000, () => { if (g.rngGenIndex == index && g.status == 0) EndTurn(game); });
        }
    }

    /// <summary>The mover's legal move chains with the dice left, as the client finds them.</summary>
    public static List<List<ChipMove>> Chains(BackgammonGame game)
    {
        bool first = game.firstPlayerIsMoving;
        var dice = GameUtil.GetDiceNumbers(game.diceNumbers);
        var result = new List<List<ChipMove>>();
        if (dice.Count == 0)
            return result;
        BackgammonBoardData board = game is LongBackgammonGame l ? l.boardData : ((ShortBackgammonGame)game).boardData;
        var longBoard = board as LongBackgammonBoardData;
        var shortBoard = board as ShortBackgammonBoardData;
        if (shortBoard != null && ShortBackgammonRules.HasChipsOnBar(shortBoard, first))
        {
            result.AddRange(ShortBackgammonRules.GetDropChipFromBarMoves(shortBoard, dice, first).Select(m => new List<ChipMove> { m }));
            return result;
        }
        bool all = longBoard != null ? LongBackgammonRules.CanRealizeAllDice(longBoard, dice, first) : ShortBackgammonRules.CanRealizeAllDiceFromOneCell(shortBoard, dice, first);
        foreach (var cell in board.cellsData)
        {
            if (cell.IsEmpty || board.chipsData[cell.LastChipIndex].chipColor != (first ? 0 : 1))
                continue;
            List<List<ChipMove>> chains;
            if (longBoard != null ? LongBackgammonRules.FindAvailableMoves(longBoard, dice, first, cell.index, out chains, all)
                : ShortBackgammonRules.StartFindAvailableMoves(shortBoard, dice, first, cell.index, out chains, all))
                result.AddRange(chains);
        }
        return result;
    }

    /// <summary>Moves the chip to the cell (-1: borne off) along the shortest legal chain that gets there.</summary>
    void Move(Game game, int chipIndex, int toCell)
    {
        var t = game.Table;
        var g = t.G;
        var b = t.Board;
        int color = g.firstPlayerIsMoving ? 0 : 1;
        if (chipIndex < 0 || chipIndex >= b.chipsData.Count || b.chipsData[chipIndex].chipColor != color)
            return;
        List<ChipMove> steps = null;
        foreach (var chain in Chains(g).Where(c => c[0].startCell == b.chipsData[chipIndex].cellIndex))
        {
            int k = chain.FindIndex(s => s.endCell == toCell);
            if (k >= 0 && (steps == null || k + 1 < steps.Count))
                steps = chain.GetRange(0, k + 1);
        }
        if (steps == null)
            return;
        t.Undo.Add((t.CopyBoard(), g.diceNumbers));
        var dice = GameUtil.GetDices(g.diceNumbers).ToList();
        foreach (var s in steps)
        {
            b.MoveChipToCell(chipIndex, s.endCell);
            dice.Remove(s.diceNumber);
            if (b is LongBackgammonBoardData lb && s.startCell == (g.firstPlayerIsMoving ? lb.firstPlayerHeadIndex : lb.secondPlayerHeadIndex))
            {
                if (g.firstPlayerIsMoving)
                    lb.firstPlayerChipsRemovedFromTheHead++;
                else
                    lb.secondPlayerChipsRemovedFromTheHead++;
            }
        }
        g.diceNumbers = dice.Count == 0 ? 0 : int.Parse(string.Concat(dice));
        t.TurnMoves.Add(string.Join(" ", steps.Select(s => (s.startCell is >= 0 and < 24 ? (s.startCell + 1).ToString() : "bar") + "/" + (s.endCell is >= 0 and < 24 ? (s.endCell + 1).ToString() : "off"))));
        if (b.chipsData.All(c => c.chipColor != color || c.cellIndex == -1))
        {
            t.Undo.Clear();
            EndGame(game, g.firstPlayerIsMoving, ShortBackgammonEndGameReason.NORMAL, LossFactor(g, !g.firstPlayerIsMoving));
            return;
        }
        if (g.diceNumbers == 0 || Chains(g).Count == 0)
        {
            t.Undo.Clear();
            Snapshot(game);
            EndTurn(game);
            return;
        }
        Snapshot(game);
    }

    static int LossFactor(BackgammonGame g, bool firstLoses) =>
        g is LongBackgammonGame l ? GameUtil.GetPlayerLossFactor(l, firstLoses) : GameUtil.GetPlayerLossFactor((ShortBackgammonGame)g, firstLoses);

    /// <summary>
    /// The end reason as the game's client reads it: the short game's codes, or for a long game the
    /// BackgammonErrorCode of the same case.
    /// </summary>
    static int Reason(BackgammonGame g, int reason) => g is not LongBackgammonGame ? reason : reason switch
    {
        ShortBackgammonEndGameReason.CANCEL_BY_INITIATOR => (int)BackgammonErrorCode.GAME_CANCELED_OPPONENT_DISCONNECTED,
        ShortBackgammonEndGameReason.FIRST_PLAYER_GAVE_UP or ShortBackgammonEndGameReason.SECOND_PLAYER_GAVE_UP => (int)BackgammonErrorCode.GAME_WIN_BY_GIVE_UP_REQUEST,
        ShortBackgammonEndGameReason.FIRST_PLAYER_TIME_OUT or ShortBackgammonEndGameReason.SECOND_PLAYER_TIME_OUT or ShortBackgammonEndGameReason.FIRST_PLAYER_LEFT_GAME
            or ShortBackgammonEndGameReason.SECOND_PLAYER_LEFT_GAME => (int)BackgammonErrorCode.GAME_WIN_TIME_UP,
        _ => reason
    };

    /// <summary>The turn's line in the game's moves: its dice and the mover's moves.</summary>
    static void LogTurn(Game game)
    {
        var t = game.Table;
        if (t.TurnDice == 0)
            return;
        string moves = string.Join(" ", t.TurnMoves);
        History.Move(game, t.TurnDice, t.G.firstPlayerIsMoving ? moves : "", t.G.firstPlayerIsMoving ? "" : moves);
        t.TurnDice = 0;
        t.TurnMoves.Clear();
    }

    void EndTurn(Game game)
    {
        LogTurn(game);
        var g = game.Table.G;
        var mover = Gamer(g, g.firstPlayerIsMoving);
        long now = Now;
        if (now > mover.moveEndTime)
            mover.gameTimeBank = Math.Max(0, mover.gameTimeBank - (now - mover.moveEndTime));
        if (g is LongBackgammonGame l)
        {
            // The turn's head count starts again, and the mover has made a move more.
            l.boardData.firstPlayerChipsRemovedFromTheHead = l.boardData.secondPlayerChipsRemovedFromTheHead = 0;
            if (g.firstPlayerIsMoving)
                l.boardData.firstPlayerMovesCount++;
            else
                l.boardData.secondPlayerMovesCount++;
        }
        g.firstPlayerIsMoving = !g.firstPlayerIsMoving;
        Roll(game, false);
    }

    /// <summary>Ends the game (or a game of a match) for the winner; money moves when a single game or the match ends.</summary>
    void EndGame(Game game, bool firstWins, int reason, int lossFactor, bool wholeMatch = false)
    {
        LogTurn(game);
        var t = game.Table;
        var g = t.G;
        var winner = Gamer(g, firstWins);
        var loser = Gamer(g, !firstWins);
        bool match = g.matchData.maxPoints > 0;
        if (!match && g.jacobyRule && g.rateFactor == 1)
            lossFactor = 1;
        g.winnerId = winner.user_id;
        g.endGameReason = Reason(g, reason);
        g.lossFactor = lossFactor;
        t.Undo.Clear();
        t.Due = null;
        if (match && !wholeMatch)
        {
            g.matchData.winPoints = g.rateFactor * lossFactor;
            winner.winPoints += g.matchData.winPoints;
            g.matchData.firstPlayerPoints = Gamer(g, true).winPoints;
            g.matchData.secondPlayerPoints = Gamer(g, false).winPoints;
            History.Move(game, 0, g.matchData.firstPlayerPoints.ToString(), g.matchData.secondPlayerPoints.ToString());
            t.Scores.Add(g.matchData.firstPlayerPoints + ":" + g.matchData.secondPlayerPoints);
            if (winner.winPoints < g.matchData.maxPoints)
            {
                g.gameState = "MatchGameEnded";
                Snapshot(game);
                Later(game, 3000, () => NextMatchGame(game));
                return;
            }
        }
        float rate = match ? g.startRate : g.startRate * g.rateFactor;
        float loss = match ? g.startRate : rate * lossFactor;
        float gain = loss - g.commission * (rate + loss);
        state.Pay(UserOf(game, loser), UserOf(game, winner), game.Currency, loss, gain);
        state.Played(game, UserOf(game, winner), UserOf(game, loser), loss, gain);
        History.Ended(game, firstWins ? gain : -loss, firstWins ? -loss : gain, firstWins, g.endGameReason, t.Scores);
        foreach (var p in g.participants)
            p.balance = game.Participants.Find(x => x.User.Id == p.user_id).User.Money(game.Currency);
        g.status = 1;
        g.gameState = "GameEnded";
        Snapshot(game);
        updateLobby(game);
    }

    void NextMatchGame(Game game)
    {
        var g = game.Table.G;
        if (g.status != 0 || g.gameState != "MatchGameEnded")
            return;
        game.Table.Board = StartBoard(game.Table.Long);
        g.rateFactor = 1;
        g.lastDoubleByFirstPlayer = g.autoDoubleWasUsed = g.beaverWasUsed = false;
        g.lossFactor = 0;
        g.winnerId = 0;
        g.endGameReason = 0;
        g.matchData.gameCount++;
        Roll(game, true);
    }

    void Cancel(Game game)
    {
        var g = game.Table.G;
        g.status = 2;
        g.endGameReason = Reason(g, ShortBackgammonEndGameReason.CANCEL_BY_INITIATOR);
        game.Table.Due = null;
        Snapshot(game);
        updateLobby(game);
    }

    /// <summary>The joiner leaves a game that waits for the initiator's confirmation (1013 to the joiner).</summary>
    void RemoveJoiner(Game game)
    {
        var joiner = game.Participants.Find(x => x.Gamer && !x.Initiator);
        if (joiner == null)
            return;
        Send(game, joiner.User, AMQPMessagesCodes.DECLINE_PLAYER, true, ResponseCodes.OK, "");
        state.Leave(game, joiner.User);
        game.GameState = game.Table.G.gameState = "OpponentWaiting";
        game.Table.G.secondPlayerSalt = "";
        Table(game);
        Snapshot(game);
        updateLobby(game);
    }

    void Later(Game game, long ms, Action action) => Later(game.Table, ms, action);

    /// <summary>After the initiator confirmed the opponent (1012), the first roll starts once both salts are in.</summary>
    public void Confirmed(Game game)
    {
        lock (sync)
        {
            Table(game);
            if (!Start(game))
                Snapshot(game);
        }
    }

    /// <summary>The game of a backgammon (type 2 or 3) message from one of its participants; false when it is not such a message.</summary>
    public bool Handle(User user, int type, Message m)
    {
        lock (sync)
        {
            var game = state.FindGame(m.game_id, type);
            if (game == null || !game.Participants.Any(x => x.User == user))
                return false;
            var t = Table(game);
            var g = t.G;
            var p = g.participants.Find(x => x.user_id == user.Id);
            bool first = p.initiator;
            bool mover = p.gamer && first == g.firstPlayerIsMoving;
            p.lastPingTime = Now;
            if (!p.connected && m.action_id != AMQPMessagesCodes.PLAYER_IN_GAME)
            {
                p.connected = true;
                p.disconnectTime = 0;
                if (g.status == 0)
                    Snapshot(game);
            }
            switch (m.action_id)
            {
                case AMQPMessagesCodes.PLAYER_IN_GAME:
                    p.connected = true;
                    p.disconnectTime = 0;
                    if (p.gamer && !string.IsNullOrEmpty(m.content) && g.firstPlayerRngHash == "" && g.secondPlayerRngHash == "")
                    {
                        if (first)
                            g.firstPlayerSalt = m.content;
                        else
                            g.secondPlayerSalt = m.content;
                    }
                    if (Start(game))
                        break;
                    Snapshot(game);
                    // A player back during a roll is asked for its string; the first roll waits for both salts (Start).
                    if (p.gamer && g.status == 0 && g.rngGenIndex > 0 && Rolling.Contains(g.gameState) && (first ? g.gameRngData.rng_string_ini_user : g.gameRngData.rng_string_join_user) == "")
                    {
                        if ((first ? g.firstPlayerRngHash : g.secondPlayerRngHash) == "")
                            AskRng(game);
                        else
                            Roll(game, g.gameState == "FirstMoveDiceGeneration");
                    }
                    break;
                case AMQPMessagesCodes.PING:
                    bool ended = p.gamer && g.status != 0;
                    Send(game, user, m.action_id, !ended, ResponseCodes.OK, ended ? (g.winnerId == user.Id ? "true" : "false") : "");
                    break;
                case AMQPMessagesCodes.CANCEL_GAME:
                    if (first && (g.gameState == "OpponentWaiting" || g.gameState == "OpponentConfirmation"))
                        Cancel(game);
                    break;
                case AMQPMessagesCodes.DECLINE_PLAYER:
                    if (first && g.gameState == "OpponentConfirmation")
                        RemoveJoiner(game);
                    break;
                case AMQPMessagesCodes.SEND_PLAYER_RNG_HASH:
                    if (!p.gamer || g.status != 0 || !Rolling.Contains(g.gameState) || m.code != g.rngGenIndex || string.IsNullOrEmpty(m.content)
                        || (first ? g.firstPlayerRngHash : g.secondPlayerRngHash) != "")
                        break;
                    if (first)
                        g.firstPlayerRngHash = m.content;
                    else
                        g.secondPlayerRngHash = m.content;
                    Snapshot(game);
                    break;
                case AMQPMessagesCodes.SEND_PLAYER_RNG_NUBMER:
                    if (!p.gamer || g.status != 0 || !Rolling.Contains(g.gameState) || m.code != g.rngGenIndex || g.firstPlayerRngHash == "" || g.secondPlayerRngHash == ""
                        || (first ? g.gameRngData.rng_string_ini_user : g.gameRngData.rng_string_join_user) != "")
                        break;
                    if (HashFor(m.content ?? "", g.firstPlayerSalt + g.secondPlayerSalt) != (first ? g.firstPlayerRngHash : g.secondPlayerRngHash))
                    {
                        Send(game, user, AMQPMessagesCodes.RNG_ERROR, false, 0, "");
                        Roll(game, g.gameState == "FirstMoveDiceGeneration");
                        break;
                    }
                    if (first)
                        g.gameRngData.rng_string_ini_user = m.content;
                    else
                        g.gameRngData.rng_string_join_user = m.content;
                    if (g.gameRngData.rng_string_ini_user != "" && g.gameRngData.rng_string_join_user != "")
                        Rolled(game);
                    else
                        Snapshot(game);
                    break;
                case AMQPMessagesCodes.CHIP_MOVE_REQUEST:
                case AMQPMessagesCodes.CHIP_DISCARD_REQUEST:
                    if (mover && g.status == 0 && g.gameState == "PlayerMove")
                        Move(game, m.chipIndex, m.action_id == AMQPMessagesCodes.CHIP_MOVE_REQUEST ? m.toCellIndex : -1);
                    break;
                case AMQPMessagesCodes.UNDO_MOVE:
                    if (mover && g.status == 0 && g.gameState == "PlayerMove" && t.Undo.Count > 0)
                    {
                        (var board, g.diceNumbers) = t.Undo[^1];
                        t.Board = board;
                        t.Undo.RemoveAt(t.Undo.Count - 1);
                        t.TurnMoves.RemoveAt(t.TurnMoves.Count - 1);
                        Snapshot(game);
                    }
                    break;
                case AMQPMessagesCodes.FORCE_END_GAME:
                    if (!p.gamer || g.status != 0)
                        break;
                    if (g.gameState == "OpponentConfirmation" && !first)
                        RemoveJoiner(game);
                    else if (g.gameState == "OpponentWaiting" || g.gameState == "OpponentConfirmation" || g.gameState == "StartingAfterRevenge")
                        Cancel(game);
                    else
                        EndGame(game, !first, first ? ShortBackgammonEndGameReason.FIRST_PLAYER_GAVE_UP : ShortBackgammonEndGameReason.SECOND_PLAYER_GAVE_UP,
                            LossFactor(g, first), m.content == "match");
                    break;
                case AMQPMessagesCodes.REQUEST_DOUBLE:
                    bool owner = g.rateFactor == 1 || g.autoDoubleWasUsed || g.lastDoubleByFirstPlayer != first;
                    if (mover && g.status == 0 && g.gameState == "DiceGeneration" && g.rateFactor < g.maxRateFactor && owner
                        && !(g.matchData.maxPoints > 0 && g.matchData.maxPoints - p.winPoints == 1))
                    {
                        g.gameState = first ? "FirstPlayerDoubling" : "SecondPlayerDoubling";
                        Send(game, user, m.action_id, true, ResponseCodes.OK, "");
                        Snapshot(game);
                    }
                    else
                        Send(game, user, m.action_id, false, 0, "");
                    break;
                case AMQPMessagesCodes.CONFIRM_DOUBLE:
                case AMQPMessagesCodes.DECLINE_DOUBLE:
                case AMQPMessagesCodes.REQUEST_REDOUBLE:
                    if (!p.gamer || g.status != 0 || g.gameState != (first ? "SecondPlayerDoubling" : "FirstPlayerDoubling"))
                        break;
                    if (m.action_id == AMQPMessagesCodes.DECLINE_DOUBLE)
                    {
                        EndGame(game, !first, t.Long ? (int)BackgammonErrorCode.GAME_WIN_BY_DOUBLING_GAVE_UP : ShortBackgammonEndGameReason.NORMAL, 1);
                        break;
                    }
                    if (m.action_id == AMQPMessagesCodes.REQUEST_REDOUBLE)
                    {
                        if (!g.beaverRule || g.beaverWasUsed || g.rateFactor * 4 > g.maxRateFactor)
                            break;
                        g.rateFactor *= 4;
                        g.beaverWasUsed = true;
                        g.lastDoubleByFirstPlayer = first;
                    }
                    else
                    {
                        g.rateFactor *= 2;
                        g.lastDoubleByFirstPlayer = !first;
                    }
                    g.autoDoubleWasUsed = false;
                    g.gameState = "DiceGeneration";
                    Snapshot(game);
                    AskRng(game);
                    break;
                case AMQPMessagesCodes.ADD_TIME_REQUEST:
                    int bank = user.Goods.FindIndex(x => x.product_type == 1 && x.product_count > 0);
                    string side = first ? "true" : "false";
                    if (bank < 0 || !mover || g.status != 0 || g.gameState != "PlayerMove")
                    {
                        Send(game, user, AMQPMessagesCodes.TIME_BANK_USED, false, 0, side);
                        break;
                    }
                    user.Goods[bank] = user.Goods[bank] with { product_count = user.Goods[bank].product_count - 1 };
                    long now = Now;
                    if (now > p.moveEndTime)
                    {
                        p.gameTimeBank = Math.Max(0, p.gameTimeBank - (now - p.moveEndTime));
                        p.moveEndTime = now;
                    }
                    p.moveEndTime += BoughtTime;
                    foreach (var x in game.Participants)
                        Send(game, x.User, AMQPMessagesCodes.TIME_BANK_USED, true, user.Goods[bank].product_count, side);
                    Snapshot(game);
                    break;
                case AMQPMessagesCodes.REVENGE_REQUEST:
                    if (!p.gamer || g.status != 1 || g.gameState != "GameEnded")
                        break;
                    var other = Gamer(g, !first);
                    int refusal = RevengeRefusal(game, other?.connected == true);
                    if (refusal != ResponseCodes.OK)
                        Send(game, user, m.action_id, false, refusal, "");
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
                    Table(next);
                    Later(next, 30000, () => { if (next.Table.G.gameState == "StartingAfterRevenge") Cancel(next); });
                    foreach (var x in next.Participants)
                        Send(game, x.User, m.action_id, true, ResponseCodes.OK, next.Id.ToString());
                    updateLobby(next);
                    break;
                case AMQPMessagesCodes.EXIT_GAME_AS_SPECTATOR:
                    if (p.gamer)
                        break;
                    state.Leave(game, user);
                    Table(game);
                    Send(game, user, m.action_id, true, ResponseCodes.OK, "");
                    Snapshot(game);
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
            foreach (var game in state.GamesOfType(2).Concat(state.GamesOfType(3)).Where(x => x.Table != null))
            {
                try
                {
                    var t = Table(game);
                    var g = t.G;
                    RunDue(t);
                    long now = Now;
                    bool changed = false;
                    foreach (var p in g.participants.Where(x => x.connected && now - x.lastPingTime > PingTimeout))
                    {
                        p.connected = false;
                        p.disconnectTime = now;
                        changed = true;
                    }
                    if (g.status == 1 && (g.gameState == "InitiatorRevenge" || g.gameState == "JoinRevenge") && !Gamer(g, g.gameState == "JoinRevenge").connected)
                    {
                        g.gameState = "GameEnded";
                        Snapshot(game);
                    }
                    if (g.status != 0 || g.rngGenIndex == 0 || g.gameState == "MatchGameEnded")
                    {
                        if (changed && g.status == 0)
                            Snapshot(game);
                        continue;
                    }
                    var mover = Gamer(g, g.firstPlayerIsMoving);
                    var lost = g.gameState == "PlayerMove" && now > mover.moveEndTime + mover.gameTimeBank ? mover
                        : g.participants.FirstOrDefault(x => x.gamer && !x.connected && (x != mover || g.gameState != "PlayerMove") && now > x.disconnectTime + x.gameTimeBank);
                    if (lost != null)
                    {
                        int reason = lost.connected ? (lost.initiator ? ShortBackgammonEndGameReason.FIRST_PLAYER_TIME_OUT : ShortBackgammonEndGameReason.SECOND_PLAYER_TIME_OUT)
                            : lost.initiator ? ShortBackgammonEndGameReason.FIRST_PLAYER_LEFT_GAME : ShortBackgammonEndGameReason.SECOND_PLAYER_LEFT_GAME;
                        EndGame(game, !lost.initiator, reason, LossFactor(g, lost.initiator));
                    }
                    else if (changed)
                        Snapshot(game);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"Backgammon game {game.Id} tick failed: {e.Message}");
                }
            }
        }
    }
}
