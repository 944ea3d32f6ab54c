using System;
using System.Collections.Generic;
using System.Linq;
using ShortBackgammon;
using UnityEngine;

/// <summary>
/// A short or long backgammon or a HighLow player beside the game under test: it enters a game with
/// its salt, rolls by commit and reveal, and moves a legal chip (or bets 1 on High) on its turn, as
/// the game's controller does.
/// </summary>
public sealed class Bot : IDisposable
{
    public readonly Player Player;
    public BackgammonGame Last;
    public HighLowGame.Game LastHighLow;
    /// <summary>Offers a double before its next roll.</summary>
    public bool DoubleBeforeRoll;
    /// <summary>The HighLow bot's secret for the roll of the game given; a random one when unset.</summary>
    public Func<HighLowGame.Game, string> Secret;
    /// <summary>The HighLow bot's rate: it moves its rate there (the opponent sees it) before its bet.</summary>
    public float Rate = 1;
    private readonly string salt = RngController.GenSalt(32);
    private readonly System.Threading.Timer pings;
    private readonly string queue;
    private long gameId;
    private string secret = "";

    /// <summary>A bot of the game whose queue is given: "incoming-sb" (short), "incoming-lb" (long) or "incoming" (HighLow).</summary>
    public Bot(string phone, string queue = "incoming-sb")
    {
        this.queue = queue;
        Player = new Player(phone);
        Player.Received = OnMessage;
        // The game pings every 2 seconds while in a game.
        pings = new System.Threading.Timer(state => { if (gameId != 0) Send(1010, ""); }, null, 2000, 2000);
    }

    public void Enter(long gameId)
    {
        this.gameId = gameId;
        Send(1003, salt);
    }

    /// <summary>Joins the game as its opponent and enters it.</summary>
    public void Join(long gameId)
    {
        Player.Send(queue, "\"action_id\":3,\"game_id\":" + gameId + ",\"currency_code\":2");
        Xunit.Assert.Contains("\"success\":true", Player.WaitFor(3));
        Enter(gameId);
    }

    public void Send(int action, string content, int code = 0)
    {
        Player.Send(queue, "\"action_id\":" + action + ",\"game_id\":" + gameId + ",\"currency\":2,\"content\":\"" + content + "\",\"code\":" + code);
    }

    private bool First => Last.initiatorId == Player.Id;

    private void OnMessage(string json)
    {
        if (json.Contains("\"action_id\":1019,") && (Last != null || LastHighLow != null))
        {
            secret = LastHighLow != null && Secret != null ? Secret(LastHighLow) : RngController.GetRandomChars(12);
            string salts = Last != null ? Last.firstPlayerSalt + Last.secondPlayerSalt : LastHighLow.firstPlayerSalt + LastHighLow.secondPlayerSalt;
            Send(1001, Hash(secret, salts), JsonUtility.FromJson<GameMessageData>(json).code);
        }
        else if ((json.Contains("\"action_id\":1009,") || json.Contains("\"action_id\":1011,")) && queue == "incoming")
        {
            var game = LastHighLow = JsonUtility.FromJson<HighLowGame.UpdateGameMessageData>(json).content;
            Reveal(game.firstPlayerRngHash, game.secondPlayerRngHash, game.rngGenIndex);
            if (game.status == 0 && game.gameState == "Bet" && game.firstPlayerIsMoving == (game.initiatorId == Player.Id))
            {
                if (game.playerRate != Rate)
                {
                    Send(1004, Rate.ToString());
                }
                Player.Send(queue, "\"action_id\":1005,\"game_id\":" + gameId + ",\"currency\":2,\"rate\":" + Rate + ",\"highSelected\":true");
            }
        }
        else if (json.Contains("\"action_id\":1009,"))
        {
            var game = Last = queue == "incoming-lb" ? JsonUtility.FromJson<UpdateLongGameMessageData>(json).content : JsonUtility.FromJson<UpdateShortGameMessageData>(json).content;
            if (DoubleBeforeRoll && game.status == 0 && game.gameState == "DiceGeneration" && game.firstPlayerIsMoving == First)
            {
                DoubleBeforeRoll = false;
                Send(1038, "");
            }
            Reveal(game.firstPlayerRngHash, game.secondPlayerRngHash, game.rngGenIndex);
            if (game.status == 0 && game.gameState == "PlayerMove" && game.firstPlayerIsMoving == First && game.diceNumbers > 0)
            {
                Move(game);
            }
        }
    }

    // Once both players have committed, the bot reveals its random string.
    private void Reveal(string firstHash, string secondHash, int index)
    {
        if (secret != "" && firstHash != "" && secondHash != "")
        {
            Send(1002, secret, index);
            secret = "";
        }
    }

    // The hash the game commits to: its secret with both players' salts, hashed 65 times.
    private static string Hash(string secret, string salt)
    {
        string hash = RngController.Hash256(secret + salt);
        for (int i = 0; i < 64; i++)
        {
            hash = RngController.Hash256(hash + secret + salt);
        }
        return hash;
    }

    private void Move(BackgammonGame game)
    {
        BackgammonBoardData board = game is LongBackgammonGame l ? l.boardData : ((ShortBackgammonGame)game).boardData;
        bool first = game.firstPlayerIsMoving;
        var move = GameServer.BackgammonGames.Chains(game).Select(c => c[0]).FirstOrDefault();
        if (move == null)
        {
            return;
        }
        int chip = move.startCell == -2 ? board.chipsData.First(c => c.cellIndex == -2 && c.chipColor == (first ? 0 : 1)).chipIndex : board.cellsData[move.startCell].LastChipIndex;
        Player.Send(queue, "\"action_id\":" + (move.endCell == -1 ? 1036 : 1023) + ",\"game_id\":" + gameId + ",\"currency\":2,\"chipIndex\":" + chip + ",\"toCellIndex\":" + move.endCell);
    }

    public void Dispose()
    {
        pings.Dispose();
        Player.Dispose();
    }
}
