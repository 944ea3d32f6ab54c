/*
 * Plays long backgammon in the client against a Bot that acts as another user through the
 * incoming-lb queue. CreateAndLetJoin takes the client from signup through the create popup into
 * the game scene, reads the new game id from PlayerPrefs and has the bot join; Confirm then
 * accepts the bot and waits until a chip can be moved. Tests check both the client's screen and
 * bot.Last, the latest game state the bot received, to follow moves, give-ups, doubling, time
 * banks, disconnects and watching. ShortBackgammonTests supplies the PlayUntil loop and MoveAChip.
 */
using System.Linq;
using LongBackgammon;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The long backgammon game scene, the game under test against a bot that plays by the game's own
/// rules, with the game server stand-in between them.
/// </summary>
public class LongBackgammonTests
{
    private static string Text(string key)
    {
        return LocalizationManager.LangDictionary[key];
    }

    /// <summary>
    /// The game under test creates a long game of rate 10 from the lobby (with doubling up to
    /// maxRateFactor) and the bot joins and enters it.
    /// </summary>
    private static long CreateAndLetJoin(string phone, Bot bot, int maxRateFactor = 1, int timeBanks = 0, int matchPoints = 0)
    {
        string hash = Game.SignUp(phone);
        if (timeBanks > 0)
        {
            // Goods are added before the lobby opens so the profile already holds the time banks
            // when the game starts.
            Game.AddGoods(phone, 1, timeBanks);
        }
        LobbyTests.OpenLobby(hash, "backgammonGameButton");
        Game.Do("tap createGameButton");
        Game.Do("type CreateGameLongBackgammonPopup/rateInput 10");
        Game.Do("type CreateGameLongBackgammonPopup/rateFactorInput " + maxRateFactor);
        if (maxRateFactor > 1)
        {
            // The beaver toggle is set only when doubling is allowed, that is, with a cap above 1.
            Game.Do("tap CreateGameLongBackgammonPopup/beaverToggle");
        }
        Game.Do("type CreateGameLongBackgammonPopup/pointsInput " + matchPoints);
        Game.Do("tap CreateGameLongBackgammonPopup/createButton");
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "LongBackgammonGameScene", 10));
        long gameId = long.Parse(PlayerPrefs.GetString("lastLongBackgammonGameId"));
        bot.Join(gameId);
        // The confirm popup naming the bot shows its join reached the creator.
        Assert.True(Game.Shows("remotePlayerConfirmPopups/playerName \"Player" + bot.Player.Id + "\""));
        return gameId;
    }

    private static void Confirm()
    {
        Game.Do("tap remotePlayerConfirmPopups/confirmButton");
        // Up to 30 s for a chip marked movable, which means the player's turn has begun.
        Assert.True(Game.Shows("circle2 [movable]", 30));
    }

    [Fact]
    public void TheCreatorDeclinesOrAcceptsTheJoinerAndBothHeadsHoldFifteenChips()
    {
        using var bot = new Bot("+79005554001", "incoming-lb");
        long gameId = CreateAndLetJoin("+79005554002", bot);
        Game.Do("tap remotePlayerConfirmPopups/declineButton");
        // Declining sends the bot action 1013; it then joins again and is accepted.
        bot.Player.WaitFor(1013);

        bot.Join(gameId);
        Assert.True(Game.Shows("remotePlayerConfirmPopups/confirmButton"));
        Game.Do("tap remotePlayerConfirmPopups/confirmButton");
        Assert.True(Game.Shows("NameText \"Player" + bot.Player.Id + "\""));
        string screen = EngineHost.Screen();
        Assert.Contains("points/cell01/chip(Clone)#15 [white]", screen);
        Assert.Contains("points/cell13/chip(Clone)#15 [black]", screen);
        // Each side starts with 15 chips on its head, cells 01 and 13, and 15 chips times 24
        // points gives the pip count 360.
        Assert.Contains("PipsText \"360\"", screen);
        // No time bank was bought.
        Assert.DoesNotContain("TimeBankButton", screen);
        var board = ((LongBackgammonGame)bot.Last).boardData;
        // The bot's own board agrees: its head cell holds all 15 chips.
        Assert.Equal(15, board.cellsData[board.secondPlayerHeadIndex].chips.Count);
    }

    [Fact]
    public void OneChipLeavesTheHeadATurnAndUndoPutsItBack()
    {
        using var bot = new Bot("+79005554011", "incoming-lb");
        CreateAndLetJoin("+79005554012", bot);
        Confirm();
        var controller = Object.FindObjectOfType<LongBackgammonGameController>();
        // Either the first turn of the player (only the head can move) or a later one.
        Assert.True(ShortBackgammonTests.PlayUntil(() => controller.game.boardData.firstPlayerMovesCount == 0 && Regex.IsMatch(EngineHost.Screen(), @"cell01/circle2 \[movable\]")));
        int dice = controller.game.diceNumbers;
        string to = ShortBackgammonTests.MoveAChip();
        Assert.NotNull(to);
        // Undo is checked only if dice remain and it is still the player's turn; otherwise the
        // move ended the turn.
        if (controller.game.diceNumbers != 0 && controller.game.firstPlayerIsMoving)
        {
            // A first double of three, four or six may take a second chip from the head.
            Assert.Equal(dice is 3333 or 4444 or 6666, EngineHost.Screen().Contains("cell01/circle2 [movable]"));
            Game.Do("tap Canvas/undoButton");
            Assert.True(Game.Shows("points/cell01/chipsCount/text \"15\""));
        }
    }

    [Fact]
    public void AWholeGameToItsLastChipBorneOffByTaps()
    {
        using var bot = new Bot("+79005554091", "incoming-lb");
        CreateAndLetJoin("+79005554092", bot);
        Confirm();
        // The bot sees status 1 when the game is over; up to 600 s are allowed for a whole game.
        Assert.True(ShortBackgammonTests.PlayUntil(() => bot.Last.status == 1, 600));
        // endGameReason 0 is asserted here, unlike the give-up and doubling reasons checked by
        // later tests.
        Assert.Equal(0, bot.Last.endGameReason);
        Assert.True(Game.Shows("playerWinPopups/revengeButton"));
    }

    /// <summary>
    /// The player gives up the game it plays against the bot.
    /// </summary>
    internal static void GiveUp(Bot bot, string phone)
    {
        CreateAndLetJoin(phone, bot);
        Confirm();
        Game.Do("tap Canvas/menuButton");
        Game.Do("tap IngameMenu/exitButton");
        Assert.True(Game.Shows("giveUpConfirmDialogs/messageText \"" + Text("Different.ShureGiveUp")));
        // The dialog shows a loss of x2, since no chip has been borne off yet.
        Assert.Contains("giveUpConfirmDialogs/status2/label \"x2\"", EngineHost.Screen());
        Game.Do("tap giveUpConfirmDialogs/confirmButton");
        Assert.True(Game.Shows("playerWinPopups/revengeButton"));
    }

    [Fact]
    public void GivingUpBeforeAChipIsOffLosesTwiceTheRateAndARematchStartsANewGame()
    {
        using var bot = new Bot("+79005554021", "incoming-lb");
        GiveUp(bot, "+79005554022");
        Assert.True(EngineHost.RunUntil(() => bot.Last.status == 1, 10));
        Assert.Equal(bot.Player.Id, bot.Last.winnerId);
        Assert.Equal(2, bot.Last.lossFactor);
        Assert.Equal((int)BackgammonErrorCode.GAME_WIN_BY_GIVE_UP_REQUEST, bot.Last.endGameReason);
        // Starting gold 1100 less twice the rate 10 leaves 1080.
        Assert.True(EngineHost.RunUntil(() => UserDataManager.Instance.gold == 1100 - 20, 10), UserDataManager.Instance.gold.ToString());

        long first = bot.Last.game_id;
        Game.Do("tap playerWinPopups/revengeButton");
        Assert.True(EngineHost.RunUntil(() => bot.Last.gameState == "InitiatorRevenge", 10));
        // Action 1025 from the bot accepts the rematch; the new game's id is the old one plus 1.
        bot.Send(1025, "");
        Assert.True(Game.Shows("gameIdText \"" + Text("GameID") + ": " + (first + 1) + "\""));
        Assert.Equal((first + 1).ToString(), PlayerPrefs.GetString("lastLongBackgammonGameId"));
    }

    [Fact]
    public void AMatchGameGivenUpCountsTwoPointsAndGivingUpTheMatchEndsIt()
    {
        using var bot = new Bot("+79005554101", "incoming-lb");
        CreateAndLetJoin("+79005554102", bot, matchPoints: 3);
        Confirm();
        Assert.Contains("NewBoardInfo/matchText \"3 point Match\"", EngineHost.Screen());
        Game.Do("tap Canvas/menuButton");
        Game.Do("tap IngameMenu/exitButton");
        Game.Do("tap gaveUpConfirmDialogMatches/endGameButton");
        // Giving up a match game credits the bot 2 points, so the score reads 0:2.
        Assert.True(Game.Shows("winMatcGamePopups/messageText \"Player" + bot.Player.Id + "\\n" + Text("Wins") + " 2 points.\\n" + Text("SCORE") + " 0:2\""));
        Game.Do("tap winMatcGamePopups/okButton");
        // The match goes on: game count 1 and a move state show the next game has started.
        Assert.True(EngineHost.RunUntil(() => bot.Last.matchData.gameCount == 1 && bot.Last.gameState == "PlayerMove", 20));

        Game.Do("tap Canvas/menuButton");
        Game.Do("tap IngameMenu/exitButton");
        Game.Do("tap gaveUpConfirmDialogMatches/endMatchButton");
        // Ending the whole match needs a further confirm, and the final score stays 0:2.
        Game.Do("tap confirmDialog/confirmButton");
        Assert.True(Game.Shows("playerWinPopups/scoreText \"0:2\""));
        Assert.True(EngineHost.RunUntil(() => bot.Last.status == 1, 10));
        Assert.Equal(bot.Player.Id, bot.Last.winnerId);
    }

    [Fact]
    public void ADoubleAnsweredWithABeaverQuadruplesTheRateAndADeclinedDoubleEndsTheGame()
    {
        using var bot = new Bot("+79005554031", "incoming-lb");
        CreateAndLetJoin("+79005554032", bot, maxRateFactor: 8);
        Game.Do("tap remotePlayerConfirmPopups/confirmButton");
        // The line must end right after [button], without (disabled), so the player may double
        // now.
        Assert.True(ShortBackgammonTests.PlayUntil(() => Regex.IsMatch(EngineHost.Screen(), @"doublingButtonNew \[button\]$", RegexOptions.Multiline)));
        Game.Do("tap Canvas/doublingButtonNew");
        Game.Do("tap doublingConfirmDialogFrom/confirmButton");
        Assert.True(EngineHost.RunUntil(() => bot.Last.gameState == "FirstPlayerDoubling", 10));
        // The bot answers with 1033, the beaver: the cube shows 4 and the rate 10 times 4 is 40.
        bot.Send(1033, "");
        Assert.True(Game.Shows("doubleDice/model [4]"));
        Assert.True(Game.Shows("rateText \"40\""));

        // The cube stays with the player, who doubles again; the bot declines.
        Assert.True(ShortBackgammonTests.PlayUntil(() => Regex.IsMatch(EngineHost.Screen(), @"doublingButtonNew \[button\]$", RegexOptions.Multiline)));
        Game.Do("tap Canvas/doublingButtonNew");
        Game.Do("tap doublingConfirmDialogFrom/confirmButton");
        Assert.True(EngineHost.RunUntil(() => bot.Last.gameState == "FirstPlayerDoubling", 10));
        // Action 1028 from the bot declines this second double, so the player wins by
        // GAME_WIN_BY_DOUBLING_GAVE_UP.
        bot.Send(1028, "");
        Assert.True(Game.Shows("playerWinPopups/revengeButton"));
        Assert.Equal(UserDataManager.Instance.id, bot.Last.winnerId);
        Assert.Equal((int)BackgammonErrorCode.GAME_WIN_BY_DOUBLING_GAVE_UP, bot.Last.endGameReason);
    }

    [Fact]
    public void ABoughtTimeBankShowsItsButtonAndAddsTwentySeconds()
    {
        using var bot = new Bot("+79005554041", "incoming-lb");
        CreateAndLetJoin("+79005554042", bot, timeBanks: 1);
        Confirm();
        Assert.True(Game.Shows("bottomPlayerTimeBankButtonNew [button]"));
        Game.Do("tap bottomPlayerTimeBankButtonNew");
        // The button adds 20 seconds, shown in its animation text.
        Assert.True(Game.Shows("bottomPlayerTimeBankAnimationNew/text \"+ 20 " + Text("Sec")));
    }

    [Fact]
    public void AWaitingGameCancelledFromItsPopupLeavesTheLobby()
    {
        using var watcher = new Player("+79005554051");
        watcher.WatchLobby("incoming-lb");
        LobbyTests.OpenLobby(Game.SignUp("+79005554052"), "backgammonGameButton");
        Game.Do("tap createGameButton");
        Game.Do("type CreateGameLongBackgammonPopup/rateInput 10");
        Game.Do("tap CreateGameLongBackgammonPopup/createButton");
        Assert.True(Game.Shows("waitingPopups/cancelButton"));
        long gameId = long.Parse(PlayerPrefs.GetString("lastLongBackgammonGameId"));
        Game.Do("tap waitingPopups/cancelButton");
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "menu", 10));
        // The lobby's update of the created game, then of the cancelled one.
        while (!watcher.WaitFor(11).Contains("\"game_id\":" + gameId + ",\"status\":2"))
        {
        }
    }

    [Fact]
    public void TheOpponentsDisconnectShowsItsCountdownAndARestartedClientReturnsToItsGame()
    {
        // No using here, since the bot is disposed partway through to act as a disconnect.
        var bot = new Bot("+79005554061", "incoming-lb");
        long gameId = CreateAndLetJoin("+79005554062", bot);
        Game.Do("tap remotePlayerConfirmPopups/confirmButton");
        Assert.True(Game.Shows("NameText \"Player" + bot.Player.Id + "\""));
        bot.Dispose();
        Assert.True(Game.Shows("playerDisconnectedPopups/timerOld/messageText \"Player" + bot.Player.Id + Text("LongBackgammon.PlayerDisconnected") + "\"", 20));

        // Restarting on the same persistentDataPath must take the client back into the game it was
        // in, checked by the game id.
        Game.Start(Application.persistentDataPath);
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "LongBackgammonGameScene", 20));
        Assert.True(Game.Shows("gameIdText \"" + Text("GameID") + ": " + gameId + "\""));
    }

    [Fact]
    public void TheMenuSwitchesTheBoardDesignAndKeepsIt()
    {
        using var bot = new Bot("+79005554071", "incoming-lb");
        CreateAndLetJoin("+79005554072", bot);
        Confirm();
        Assert.True(Game.Shows("NewBoardInfo/gameIdText"));
        Game.Do("tap Canvas/menuButton");
        Game.Do("tap IngameMenu/oldBoard");
        Assert.True(Game.Shows("OldBoardInfo/gameIdText"));
        Assert.DoesNotContain("NewBoardInfo/", EngineHost.Screen());
        // The choice is kept in PlayerPrefs under BoardType, 0 for the old board and 1 for the
        // new.
        Assert.Equal(0, PlayerPrefs.GetInt("BoardType"));
        Game.Do("tap IngameMenu/newBoard");
        Assert.True(Game.Shows("NewBoardInfo/gameIdText"));
        Assert.Equal(1, PlayerPrefs.GetInt("BoardType"));
    }

    [Fact]
    public void ASpectatorSeesBothPlayersDisconnectedAndLeavesForTheMenu()
    {
        var first = new Bot("+79005554081", "incoming-lb");
        var second = new Bot("+79005554082", "incoming-lb");
        // Two bots set up a game in progress without the client: the first creates and enters, the
        // second joins, and the first confirms with 1012 once the state is OpponentConfirmation.
        long gameId = first.Player.CreateBackgammon("incoming-lb", 7, GameCurrencyCode.GOLD);
        first.Enter(gameId);
        second.Join(gameId);
        Assert.True(EngineHost.RunUntil(() => first.Last?.gameState == "OpponentConfirmation", 10));
        first.Send(1012, "");

        LobbyTests.OpenLobby(Game.SignUp("+79005554083"), "backgammonGameButton");
        Game.Do("tap " + LobbyTests.Row("7"));
        Game.Do("tap confirmButton");
        Assert.True(Game.Shows("ExitButtonSpectatorNew", 15));
        Assert.True(Game.Shows("player2NameText \"Player" + first.Player.Id + "\""));
        // Waits until fewer than two pip counts still read 360, that is, until a move has been
        // made.
        Assert.True(EngineHost.RunUntil(() => Regex.Matches(EngineHost.Screen(), "PipsText \"360\"").Count < 2, 30));

        first.Dispose();
        second.Dispose();
        // With both bots disposed, the spectator sees the popup for both players disconnected.
        Assert.True(Game.Shows("bothPlayerDisconnectedPopups/playerNameLeft \"Player" + first.Player.Id + "\"", 20));
        Game.Do("tap ExitButtonSpectatorNew");
        Game.Do("tap confirmButton");
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "menu", 10));
    }
}
