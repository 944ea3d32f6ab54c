/*
 * Drives the short backgammon game scene through taps and the text screen dump, with a Bot in the
 * other seat. CreateAndLetJoin is the shared setup: it signs a player up, grants any goods asked
 * for, creates a game of rate 5 from the lobby, reads the game id back from PlayerPrefs and lets
 * the bot join, leaving the creator's confirm popup on screen for the test to answer. MoveAChip
 * and PlayUntil play the local player's turns by reading [movable] and [target] marks from the
 * dump, while the bot plays its own turns. Results are checked both on screen and in the bot's
 * last game state, bot.Last. The last tests feed hand-built updates straight into the controller
 * and the RNG checker and look for action 1041 warnings in the log through Warning.
 */
using System.Linq;
using ShortBackgammon;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The short backgammon game scene, the game under test against a bot that plays by the game's own
/// rules, with the game server stand-in between them.
/// </summary>
public class ShortBackgammonTests
{
    /// <summary>
    /// Expected texts are built from the localization dictionary, so the assertions hold in
    /// whatever language the client has loaded.
    /// </summary>
    private static string Text(string key)
    {
        return LocalizationManager.LangDictionary[key];
    }

    /// <summary>
    /// The game under test creates a game from the lobby and the bot joins and enters it. With the
    /// random input, the player has bought it.
    /// </summary>
    private static long CreateAndLetJoin(string phone, Bot bot, bool doubling = false, int timeBanks = 0, int matchPoints = 0, bool rngInput = false)
    {
        // The hash that SignUp returns is what OpenLobby logs in with.
        string hash = Game.SignUp(phone);
        if (timeBanks > 0)
        {
            // Goods of kind 1 are granted only when asked for, so a default game shows no time
            // bank button, which TheTimeBankButtonShowsOnlyWithABoughtTimeBankAndAddsTwentySeconds
            // relies on.
            Game.AddGoods(phone, 1, timeBanks);
        }
        if (rngInput)
        {
            // One unit of goods kind 2 has to be granted before IngameMenu/rngInput can be used in
            // the random input test.
            Game.AddGoods(phone, 2, 1);
        }
        LobbyTests.OpenLobby(hash, "shortBackgammonGameButton");
        Game.Do("tap createGameButton");
        // A rate of 5 sets the sums later tests check: 10 after an accepted double, and 1100 − 15
        // after a loss with factor 3.
        Game.Do("type CreateGameShortBackgammonPopup/rateInput 5");
        if (doubling)
        {
            Game.Do("tap CreateGameShortBackgammonPopup/doublingToggle");
        }
        if (matchPoints > 0)
        {
            // The points slider reads its value as the odd number of points at or above it.
            Game.Do("tap matchTab");
            // For example, matchPoints 5 slides to 4, which the slider reads as 5 points.
            Game.Do("slide pointsSlider/slider " + (matchPoints - 1));
        }
        Game.Do("tap CreateGameShortBackgammonPopup/createButton");
        // Creation is done once the game scene is active; RunUntil gives up after 10 seconds and
        // returns false.
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "ShortBackgammonGameScene", 10));
        // The same PlayerPrefs key is read by the rematch test to check the new game id;
        // long.Parse throws when the stored text is not a number.
        long gameId = long.Parse(PlayerPrefs.GetString("lastShortBackgammonGameId"));
        bot.Join(gameId);
        // The method returns only after the creator sees the joiner's name, "Player" plus its id,
        // so callers can tap confirm or decline straight away.
        Assert.True(Game.Shows("remotePlayerConfirmPopups/playerName \"Player" + bot.Player.Id + "\""));
        return gameId;
    }

    [Fact]
    public void TheCreatorDeclinesOrAcceptsTheJoinerAndTheDeclinedPlayerIsTold()
    {
        using var bot = new Bot("+79005553001");
        long gameId = CreateAndLetJoin("+79005553002", bot);
        Game.Do("tap remotePlayerConfirmPopups/declineButton");
        // The bot's player blocks until it gets a message with action id 1013, the same id the
        // creator bot sends later in this test to turn away an incoming player.
        bot.Player.WaitFor(1013);

        // After the decline the seat is open again, so the same bot can join a second time and
        // bring back the confirm popup.
        bot.Join(gameId);
        Assert.True(Game.Shows("remotePlayerConfirmPopups/confirmButton"));
        Game.Do("tap remotePlayerConfirmPopups/confirmButton");
        Assert.True(Game.Shows("NameText \"Player" + bot.Player.Id + "\""));
        string screen = EngineHost.Screen();
        // Checks the starting position: a second chip clone on cell01 and on cell24, and a count
        // text of 5 on cell19.
        Assert.Contains("points/cell01/chip(Clone)#2 [white]", screen);
        Assert.Contains("points/cell24/chip(Clone)#2 [black]", screen);
        Assert.Contains("points/cell19/chipsCount/text \"5\"", screen);

        // Declined by the bot's game, the player is back in the menu and told why.
        using var creator = new Bot("+79005553003");
        // The game is created at rate 8 in gold, and the lobby row is found below by that "8".
        long other = creator.Player.CreateBackgammon("incoming-sb", 8, GameCurrencyCode.GOLD);
        creator.Enter(other);
        LobbyTests.OpenLobby(Game.SignUp("+79005553004"), "shortBackgammonGameButton");
        Game.Do("tap " + LobbyTests.Row("8"));
        Game.Do("tap confirmButton");
        // Declined once the game has entered: its handlers are listening by then.
        Assert.True(EngineHost.RunUntil(() => creator.Last?.participants.Count(p => p.connected) == 2, 10));
        creator.Send(1013, "");
        Assert.True(Game.Shows("InfoPopup/messageText \"" + Text("Opponent") + " " + Text("LongBackgammon.DeclinedOffer") + "\""));
        Assert.Equal("menu", SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Taps the top chip of the first point that can move, then its first target, and waits until
    /// the board shows the move; returns the target, or null when no move was made.
    /// </summary>
    internal static string MoveAChip()
    {
        // Takes the first circle or circle2 marked [movable] in the dump; group 1 is a point, or
        // topBar or bottomBar when a chip must enter from the bar.
        string from = Regex.Match(EngineHost.Screen(), @"Board/((points/cell\d\d|topBar|bottomBar))/circle2? \[movable\]").Groups[1].Value;
        // The chips at the source are counted now, so the move can be confirmed later by one fewer
        // chip being there.
        int before = Regex.Matches(EngineHost.Screen(), "Board/" + from + "/chip").Count;
        // The last chip name at that point is used; the trailing space in the pattern keeps child
        // paths such as "chip(Clone)/..." from matching.
        string chip = Regex.Matches(EngineHost.Screen(), @"Board/" + from + @"/(chip\(Clone\)(#\d+)?) ").Last().Groups[1].Value;
        Game.Do("tap Board/" + from + "/" + chip);
        // The board may have changed since it was read: then there is no target, and no move.
        if (!Game.Shows(" [target]", 3))
        {
            return null;
        }
        // A point or the tray that the chip is borne off to.
        string to = Regex.Match(EngineHost.Screen(), @"Board/(points/cell\d\d|\w+DiscardChips\w*)/(triangle|highlightImage) \[target\]").Groups[1].Value;
        // The tap goes to the point or tray itself, group 1, not to its triangle or highlight
        // image.
        Game.Do("tap Board/" + to);
        // The target is returned only if the source loses one chip within 10 seconds, so callers
        // can assert NotNull on a real move.
        return EngineHost.RunUntil(() => Regex.Matches(EngineHost.Screen(), "Board/" + from + "/chip").Count == before - 1, 10) ? to : null;
    }

    /// <summary>
    /// The player moves on each of its turns until done.
    /// </summary>
    internal static bool PlayUntil(System.Func<bool> done, float seconds = 60)
    {
        // Each poll checks done first, so no further move is made once the goal holds; a move is
        // tried only while the screen shows a movable mark, that is on the player's turn.
        return EngineHost.RunUntil(() =>
        {
            if (!done() && Regex.IsMatch(EngineHost.Screen(), @"circle2? \[movable\]"))
            {
                MoveAChip();
            }
            // done is checked again after the move, so a move that ends the game is counted in the
            // same poll, and RunUntil returns true.
            return done();
        }, seconds);
    }

    [Fact]
    public void TheBoughtRandomInputTakesTheTypedDigitsForTheRollAndCloses()
    {
        using var bot = new Bot("+79005553111");
        CreateAndLetJoin("+79005553112", bot, rngInput: true);
        // Auto random is turned off and random input turned on before the joiner is confirmed, so
        // these settings are in place from the first roll.
        Game.Do("tap Canvas/menuButton");
        Game.Do("tap IngameMenu/autoRandomToggle");
        Game.Do("tap IngameMenu/rngInput");
        Game.Do("tap IngameMenu/closeButton");
        Game.Do("tap remotePlayerConfirmPopups/confirmButton");
        // The screen dump is passed as the failure message when the keyboard does not show within
        // 30 seconds.
        Assert.True(Game.Shows("randomInput/keyboard/key5", 30), EngineHost.Screen());
        Game.Do("tap key5");
        Assert.Contains("randomInput/text \"5\"", EngineHost.Screen());
        Game.Do("tap keyboard/returnButton");
        Assert.DoesNotContain("randomInputPanel", EngineHost.Screen());
        // The game reveals the typed string once both have committed.
        string reveal = "incoming-sb \\{\"action_id\":1002,.*\"user_hash\":\"" + UserInfo.UserHash + "\".*\"content\":\"5\"";
        // WaitForLog is polled in 0.1 second slices inside RunUntil's 20 seconds until a matching
        // incoming-sb line with action 1002, the player's hash and content "5" appears.
        Assert.True(EngineHost.RunUntil(() => Game.WaitForLog(reveal, 0.1f) != null, 20));
    }

    [Fact]
    public void TheSlidersCountdownIsAtThePlayersOwnSeatAndARepeatedFirstRollShowsAgain()
    {
        using var bot = new Bot("+79005553121");
        long gameId = CreateAndLetJoin("+79005553122", bot);
        // Turning auto random off is what brings up the slider that the countdown check below
        // needs.
        Game.Do("tap Canvas/menuButton");
        Game.Do("tap IngameMenu/autoRandomToggle");
        Game.Do("tap IngameMenu/closeButton");
        Game.Do("tap remotePlayerConfirmPopups/confirmButton");
        // The creator sits at the bottom, as its move timer shows.
        Assert.True(Game.Shows("randomSliderOverlay/randomSlider/slider", 30));
        // Only the bottom timer is shown, so the countdown is at the creator's own seat.
        Assert.Contains("bottomTimerGameObject/time", EngineHost.Screen());
        Assert.DoesNotContain("topTimerGameObject/time", EngineHost.Screen());

        // A first roll of 3 and 3 is rolled again, and the same result may come once more.
        var dice = Object.FindObjectOfType<ShortBackgammonDiceController>(true);
        // Each result goes straight to the dice controller; the check is that the second 33,
        // coming after a 0, still reaches the view and shows a 3.
        foreach (int result in new[] { 33, 0, 33 })
        {
            // The update carries only the game id, the first-roll state and the rng result.
            dice.UpdateDiceView(new ShortBackgammonGame { game_id = gameId, gameState = "FirstMoveDiceGeneration", gameRngData = new GameRngData { rng_result = result } }, true);
        }
        Assert.Contains("Dice/dice1/model [3]", EngineHost.Screen());
    }

    [Fact]
    public void BothRollAndThePlayerMovesAChipToAHighlightedPoint()
    {
        using var bot = new Bot("+79005553011");
        long gameId = CreateAndLetJoin("+79005553012", bot);
        Game.Do("tap remotePlayerConfirmPopups/confirmButton");

        // The bot plays its own turns; the player's turn shows its movable points.
        Assert.True(Game.Shows("circle2 [movable]", 30));
        // MoveAChip returns the target point or tray, which must now hold a chip.
        string to = MoveAChip();
        Assert.NotNull(to);
        Assert.Contains("Board/" + to + "/chip", EngineHost.Screen());
        // A timeout of 0 checks only the log already written; the comma after the game id keeps a
        // longer id with the same digits from matching.
        Assert.Null(Game.WaitForLog("\"action_id\":1041,.*\"game_id\":" + gameId + ",", 0));
    }

    [Fact]
    public void AWholeGameToItsLastChipBorneOffByTapsPassesTheRngChecks()
    {
        using var bot = new Bot("+79005553101");
        long gameId = CreateAndLetJoin("+79005553102", bot);
        Game.Do("tap remotePlayerConfirmPopups/confirmButton");
        // The player and the bot play to the end, bear-offs included, for up to 300 seconds, until
        // the bot's state has status 1.
        Assert.True(PlayUntil(() => bot.Last.status == 1, 300));
        // NORMAL shows the game ended by play, not by giving up.
        Assert.Equal(ShortBackgammonEndGameReason.NORMAL, bot.Last.endGameReason);
        Assert.True(Game.Shows("playerWinPopups/revengeButton"));
        // No 1041 warning was logged for this game at any point in the whole game.
        Assert.Null(Game.WaitForLog("\"action_id\":1041,.*\"game_id\":" + gameId + ",", 0));
    }

    [Fact]
    public void ADoubleAcceptedDoublesTheRateAndTheCubeAndADoubleDeclinedLosesTheGame()
    {
        using var bot = new Bot("+79005553061");
        CreateAndLetJoin("+79005553062", bot, true);
        Game.Do("tap remotePlayerConfirmPopups/confirmButton");
        // The double button is open for a moment before the player's own roll.
        Assert.True(PlayUntil(() => Regex.IsMatch(EngineHost.Screen(), @"doublingButtonNew \[button\]$", RegexOptions.Multiline)));
        Game.Do("tap Canvas/doublingButtonNew");
        // The offer is 10, twice the rate of 5.
        Assert.True(Game.Shows("doublingConfirmDialogFrom/messageText \"10\""));
        Game.Do("tap doublingConfirmDialogFrom/confirmButton");
        // The bot answers with 1027 only once its state shows FirstPlayerDoubling; after that the
        // rate reads 10 and the cube 2.
        Assert.True(EngineHost.RunUntil(() => bot.Last.gameState == "FirstPlayerDoubling", 10));
        bot.Send(1027, "");
        Assert.True(Game.Shows("rateText \"10\""));
        Assert.Contains("doubleDice/model [2]", EngineHost.Screen());

        // The cube is the bot's now: it doubles before its roll and the player declines.
        bot.DoubleBeforeRoll = true;
        Assert.True(PlayUntil(() => EngineHost.Screen().Contains("doublingConfirmDialogs/messageText \"20\"")));
        Game.Do("tap doublingConfirmDialogs/declineButton");
        Assert.True(Game.Shows("playerWinPopups/revengeButton"));
        Assert.Equal(bot.Player.Id, bot.Last.winnerId);
        // Gold goes from 1100 down by 10: declining the offer to 20 loses the game at the current
        // rate of 10.
        Assert.True(EngineHost.RunUntil(() => UserDataManager.Instance.gold == 1100 - 10, 10), UserDataManager.Instance.gold.ToString());
    }

    [Fact]
    public void TheTimeBankButtonShowsOnlyWithABoughtTimeBankAndAddsTwentySeconds()
    {
        using var bot = new Bot("+79005553071");
        CreateAndLetJoin("+79005553072", bot);
        Game.Do("tap remotePlayerConfirmPopups/confirmButton");
        Assert.True(Game.Shows("circle2 [movable]", 30));
        // Without a bought time bank, no TimeBankButton appears anywhere in the dump.
        Assert.DoesNotContain("TimeBankButton", EngineHost.Screen());

        using var other = new Bot("+79005553073");
        // A second game with another bot, this time with one time bank bought.
        CreateAndLetJoin("+79005553074", other, timeBanks: 1);
        Game.Do("tap remotePlayerConfirmPopups/confirmButton");
        Assert.True(Game.Shows("circle2 [movable]", 30));
        Assert.True(Game.Shows("bottomPlayerTimeBankButtonNew [button]"));
        // The participant that is not the bot is the player; its move end time is the base for the
        // added time.
        long before = other.Last.participants.First(p => p.user_id != other.Player.Id).moveEndTime;
        Game.Do("tap bottomPlayerTimeBankButtonNew");
        Assert.True(Game.Shows("bottomPlayerTimeBankAnimationNew/text \"+ 20 " + Text("Sec")));
        // The only bank bought is now spent.
        Assert.Equal(0, UserDataManager.Instance.TimeBanksCount);
        // The move end time grows by 20000, the 20 seconds the animation shows.
        Assert.True(EngineHost.RunUntil(() => other.Last.participants.First(p => p.user_id != other.Player.Id).moveEndTime == before + 20000, 10));
        // With no banks left the button is gone.
        Assert.DoesNotContain("TimeBankButton", EngineHost.Screen());
    }

    [Fact]
    public void TheOpponentsDisconnectShowsItsCountdownAndARestartedClientReturnsToItsGame()
    {
        // No using here: the bot is disposed by hand halfway through.
        var bot = new Bot("+79005553081");
        long gameId = CreateAndLetJoin("+79005553082", bot);
        Game.Do("tap remotePlayerConfirmPopups/confirmButton");
        Assert.True(Game.Shows("NameText \"Player" + bot.Player.Id + "\""));
        // The bot quits: no more pings.
        bot.Dispose();
        // The popup text is "Player" and the id followed directly by the localized text, with no
        // space, shown within 20 seconds.
        Assert.True(Game.Shows("playerDisconnectedPopups/timerOld/messageText \"Player" + bot.Player.Id + Text("LongBackgammon.PlayerDisconnected") + "\"", 20));
        // The countdown is shown as minutes and two-digit seconds.
        Assert.Matches(@"playerDisconnectedPopups/timerOld/Text ""\d:\d\d""", EngineHost.Screen());

        // The player quits too and starts again with its data: the login names the game, which it
        // enters again.
        Game.Start(Application.persistentDataPath);
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "ShortBackgammonGameScene", 20));
        Assert.True(Game.Shows("gameIdText \"" + Text("GameID") + ": " + gameId + "\""));
        Assert.True(Game.Shows("playerDisconnectedPopups/timerOld/messageText", 20));
    }

    [Fact]
    public void AMatchGameGivenUpShowsTheScoreTheNextGameStartsAndGivingUpTheMatchEndsIt()
    {
        using var bot = new Bot("+79005553091");
        CreateAndLetJoin("+79005553092", bot, matchPoints: 5);
        Game.Do("tap remotePlayerConfirmPopups/confirmButton");
        Assert.True(Game.Shows("circle2 [movable]", 30));
        Game.Do("tap Canvas/menuButton");
        Game.Do("tap IngameMenu/exitButton");
        Game.Do("tap gaveUpConfirmDialogMatches/endGameButton");
        // Given up early, the game counts three points: a backgammon.
        Assert.True(Game.Shows("winMatcGamePopups/messageText \"Player" + bot.Player.Id + "\\n" + Text("Wins") + " 3 point.\\n" + Text("SCORE") + " 0:3\""));
        Game.Do("tap winMatcGamePopups/okButton");
        // The next game of the match is running when gameCount is 1 and the state is PlayerMove;
        // five chips on cell19 show a fresh board.
        Assert.True(EngineHost.RunUntil(() => bot.Last.matchData.gameCount == 1 && bot.Last.gameState == "PlayerMove", 20));
        Assert.True(Game.Shows("points/cell19/chipsCount/text \"5\""));

        Game.Do("tap Canvas/menuButton");
        Game.Do("tap IngameMenu/exitButton");
        // The second menu exit ends the whole match rather than only the current game.
        Game.Do("tap gaveUpConfirmDialogMatches/endMatchButton");
        Assert.True(Game.Shows("confirmDialog/messageText \"" + Text("Different.ShureGiveUp") + "\\n" + Text("Different.MatchDefeat") + ".\""));
        Game.Do("tap confirmDialog/confirmButton");
        Assert.True(Game.Shows("playerWinPopups/revengeButton"));
        Assert.True(EngineHost.RunUntil(() => bot.Last.status == 1, 10));
        // Giving up the match makes the bot the winner of the game it is in.
        Assert.Equal(bot.Player.Id, bot.Last.winnerId);
    }

    /// <summary>
    /// The game under test and the bot play a game of rate 5 that the player then gives up.
    /// </summary>
    private static void GiveUp(Bot bot, string phone)
    {
        CreateAndLetJoin(phone, bot);
        Game.Do("tap remotePlayerConfirmPopups/confirmButton");
        Assert.True(Game.Shows("circle2 [movable]", 30));
        Game.Do("tap Canvas/menuButton");
        Game.Do("tap IngameMenu/exitButton");
        // Early in the game the loser has chips in the winner's home: a backgammon.
        Assert.True(Game.Shows("giveUpConfirmDialogs/messageText \"" + Text("Different.ShureGiveUp") + "\\n" + Text("Different.CountedDefeat") + " " + Text("Different.Coke") + "\""));
        // The x3 status label matches the loss factor of 3 that
        // GivingUpEndsTheGameWithItsLossFactorForBoth checks.
        Assert.Contains("giveUpConfirmDialogs/status3/label \"x3\"", EngineHost.Screen());
        Game.Do("tap giveUpConfirmDialogs/confirmButton");
        Assert.True(Game.Shows("playerWinPopups/revengeButton"));
    }

    [Fact]
    public void GivingUpEndsTheGameWithItsLossFactorForBoth()
    {
        using var bot = new Bot("+79005553021");
        GiveUp(bot, "+79005553022");
        Assert.True(EngineHost.RunUntil(() => bot.Last.status == 1, 10));
        Assert.Equal(bot.Player.Id, bot.Last.winnerId);
        // Gold falls by 15: the rate of 5 times the loss factor of 3.
        Assert.Equal(3, bot.Last.lossFactor);
        Assert.True(EngineHost.RunUntil(() => UserDataManager.Instance.gold == 1100 - 15, 10), UserDataManager.Instance.gold.ToString());
    }

    [Fact]
    public void ARematchAcceptedStartsANewGameAndARefusedOneIsTold()
    {
        using var bot = new Bot("+79005553031");
        GiveUp(bot, "+79005553032");
        // The rematch is expected to get the next game id, first + 1.
        long first = bot.Last.game_id;
        Game.Do("tap playerWinPopups/revengeButton");
        Assert.True(EngineHost.RunUntil(() => bot.Last.gameState.EndsWith("Revenge"), 10));
        // Once the bot's state ends in "Revenge" it answers with 1025, and the client moves to the
        // new game and stores its id.
        bot.Send(1025, "");
        Assert.True(Game.Shows("gameIdText \"" + Text("GameID") + ": " + (first + 1) + "\""));
        Assert.Equal((first + 1).ToString(), PlayerPrefs.GetString("lastShortBackgammonGameId"));

        using var other = new Bot("+79005553033");
        GiveUp(other, "+79005553034");
        Game.Do("tap playerWinPopups/revengeButton");
        Assert.True(EngineHost.RunUntil(() => other.Last.gameState.EndsWith("Revenge"), 10));
        // A 1026 answer from the bot brings up the refusal text.
        other.Send(1026, "");
        Assert.True(Game.Shows(Text("OpponentRefused")));
    }

    [Fact]
    public void ASpectatorWatchesTheMovesAndLeavesForTheMenu()
    {
        using var first = new Bot("+79005553041");
        using var second = new Bot("+79005553042");
        long gameId = first.Player.CreateBackgammon("incoming-sb", 7, GameCurrencyCode.GOLD);
        first.Enter(gameId);
        second.Join(gameId);
        // The first bot sends 1012 only once the game waits for its confirmation, after which the
        // two bots play with no local player.
        Assert.True(EngineHost.RunUntil(() => first.Last?.gameState == "OpponentConfirmation", 10));
        first.Send(1012, "");

        LobbyTests.OpenLobby(Game.SignUp("+79005553043"), "shortBackgammonGameButton");
        Game.Do("tap " + LobbyTests.Row("7"));
        Game.Do("tap confirmButton");
        // The spectator's exit button shows that the client entered as a watcher.
        Assert.True(Game.Shows("ExitButtonSpectatorNew", 15));
        Assert.True(Game.Shows("player2NameText \"Player" + first.Player.Id + "\""));
        // While both pip texts read 167, no move has been shown yet; fewer than two matches means
        // a move has reached the spectator.
        Assert.True(EngineHost.RunUntil(() => Regex.Matches(EngineHost.Screen(), "PipsText \"167\"").Count < 2, 30));

        Game.Do("tap ExitButtonSpectatorNew");
        Game.Do("tap confirmButton");
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "menu", 10));
    }

    /// <summary>
    /// An update of one roll by colour 0: the commitments to both numbers, the numbers revealed so
    /// far and the board.
    /// </summary>
    private static ShortBackgammonGame Update(long gameId, int index, string first, string second, string firstRevealed, ShortBackgammonBoardData board)
    {
        // The commitments are hashes of both full strings, while the first player's revealed
        // string can be passed as empty, as the real one, or changed.
        return new ShortBackgammonGame
        {
            game_id = gameId, rngGenIndex = index, firstPlayerIsMoving = true, boardData = board,
            firstPlayerRngHash = RngController.HashForSecretString(first), secondPlayerRngHash = RngController.HashForSecretString(second),
            gameRngData = new GameRngData { rng_string_ini_user = firstRevealed, rng_string_join_user = second },
        };
    }

    private static ShortBackgammonBoardData Moved(ShortBackgammonBoardData board, int chip, int cell)
    {
        // Working on a copy leaves each earlier board as it was, so start, bornOff and moved stay
        // separate positions.
        var copy = board.Copy();
        copy.MoveChipToCell(chip, cell);
        return copy;
    }

    private static string Warning(long gameId, PlayerWarningResults result)
    {
        // Waits up to 2 seconds for a 1041 line for this game whose content is the warning's
        // integer value, and returns null when none appears.
        return Game.WaitForLog("\"action_id\":1041,.*\"game_id\":" + gameId + ",.*\"content\":\"" + (int)result + "\"", 2);
    }

    [Fact]
    public void AStaleUpdateIsDroppedAndTheRngCheckerFlagsAReusedDieAndATamperedRevealButNotABearOff()
    {
        using var bot = new Bot("+79005553051");
        long gameId = CreateAndLetJoin("+79005553052", bot);
        Game.Do("tap remotePlayerConfirmPopups/confirmButton");
        Assert.True(Game.Shows("NameText \"Player" + bot.Player.Id + "\""));
        var controller = Object.FindObjectOfType<ShortBackgammonGameController>();
        // A JSON round trip gives an independent copy, set 1000 behind the current server time.
        var stale = JsonUtility.FromJson<ShortBackgammonGame>(JsonUtility.ToJson(controller.game));
        stale.currentServerTime -= 1000;
        controller.UpdateGameState(stale);
        // The controller has not taken the older update as its game.
        Assert.NotSame(stale, controller.game);

        // Both numbers revealed give the dice 3 and 5 (in either order).
        int n = 0;
        // Counts n up from 0 until the pair of numbers from "a" + n and "b" sorts to 3 and 5.
        while (!RngController.GetRNG("a" + n, "b").OrderBy(d => d).SequenceEqual(new[] { 3, 5 }))
        {
            n++;
        }
        string first = "a" + n;
        var checker = Object.FindObjectOfType<ShortBackgammonRngChecker>();
        // Chips 0 and 1 on 21, chip 2 on 18: 1 is borne off with the 3, 2 moves the 5, then 0
        // would be borne off with the 3 once more.
        var start = ShortBackgammonRulesTests.Board((0, 21, 2), (0, 18, 1), (0, 22, 12), (1, 0, 15));
        var bornOff = Moved(start, 1, -1);
        var moved = Moved(bornOff, 2, 23);
        foreach (var board in new[] { start, bornOff, moved })
        {
            // All three updates share roll index 1000: the 3 bears chip 1 off and the 5 moves chip
            // 2 from 18 to 23, so both dice are used once each.
            checker.GameUpdated(Update(gameId, 1000, first, "b", first, board));
        }
        Assert.Null(Warning(gameId, PlayerWarningResults.FailedMovesCheck));
        checker.GameUpdated(Update(gameId, 1000, first, "b", first, Moved(moved, 0, -1)));
        // Bearing off chip 0 in the same roll would need a third die, which gives the warning.
        Assert.NotNull(Warning(gameId, PlayerWarningResults.FailedMovesCheck));

        // Roll 1001 is first sent with no reveal, then with a reveal that differs from the
        // committed string, which gives the numbers comparison warning.
        checker.GameUpdated(Update(gameId, 1001, first, "b", "", moved));
        checker.GameUpdated(Update(gameId, 1001, first, "b", first + "x", moved));
        Assert.NotNull(Warning(gameId, PlayerWarningResults.FailedNumbersComparison));
    }
}
