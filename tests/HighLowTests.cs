using HighLowGame;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The HighLow game scene, the game under test against a bot that bets 1 on High on its moves,
/// with the game server stand-in between them.
/// </summary>
public class HighLowTests
{
    private static string Text(string key)
    {
        return LocalizationManager.LangDictionary[key];
    }

    /// <summary>
    /// The game under test creates a game with a bank of 100 and 4 moves from the lobby, and the
    /// bot joins and enters it. With the random input, the player has bought it and turns it on in
    /// the options, in place of the automatic random.
    /// </summary>
    private static long CreateAndLetJoin(string phone, Bot bot, int moves = 4, bool rngInput = false)
    {
        string hash = Game.SignUp(phone);
        if (rngInput)
        {
            Game.AddGoods(phone, 2, 1);
        }
        LobbyTests.OpenLobby(hash, "ralvevexGameButton");
        Game.Do("tap createGameButton");
        Game.Do("type CreateGameHighLowPopup/rateInput 100");
        Game.Do("type CreateGameHighLowPopup/movesCountInput " + moves);
        Game.Do("tap CreateGameHighLowPopup/createButton");
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "HighLowGameScene", 10));
        if (rngInput)
        {
            Game.Do("tap optionsButton");
            Game.Do("tap HighLowGameOptionsScreen/autoRandomToggle");
            Game.Do("tap rngInputRow/rngInputToggle");
        }
        long gameId = long.Parse(PlayerPrefs.GetString("lastHighLowGameId"));
        bot.Join(gameId);
        Assert.True(Game.Shows("playerConfirmationPopup/nickname \"Player" + bot.Player.Id + "\""));
        return gameId;
    }

    /// <summary>
    /// Confirms the bot and waits for the player's first bet: its opponent, the bot, has rolled.
    /// </summary>
    private static void Start()
    {
        Game.Do("tap playerConfirmationPopup/confirmButton");
        Assert.True(Game.Shows("firstPlayerMoneyText \"100\"", 20));
        // With the random input, the player types its string for the roll.
        Assert.True(PlayUntil(() => Object.FindObjectOfType<GameController>().game.gameState == "Bet", 20));
        Assert.True(Game.Shows("secondPlayerDicesText", 20));
    }

    /// <summary>
    /// The bot's secret with which the player's random string, "5", rolls that sum.
    /// </summary>
    private static string SecretFor(int sum)
    {
        int i = 0;
        while (RngController.GetRNG("5", "s" + i).Sum() != sum)
        {
            i++;
        }
        return "s" + i;
    }

    [Fact]
    public void TheCreatorDeclinesOrConfirmsTheJoinerAndTheGameStartsWithBothBanks()
    {
        using var bot = new Bot("+79005555001", "incoming");
        long gameId = CreateAndLetJoin("+79005555002", bot);
        Game.Do("tap playerConfirmationPopup/declineButton");
        bot.Player.WaitFor(1013);

        bot.Join(gameId);
        Assert.True(Game.Shows("playerConfirmationPopup/confirmButton"));
        Start();
        Assert.True(Game.Shows("secondPlayerMoneyText \"100\""));
        Assert.Contains("movesIndexText \"" + Text("Move") + " 1" + Text("From") + "4\"", EngineHost.Screen());
    }

    [Fact]
    public void TheMoverSetsTheRateWhichTheOpponentSeesBetsAndTheResultMovesTheMoney()
    {
        using var bot = new Bot("+79005555011", "incoming");
        CreateAndLetJoin("+79005555012", bot);
        Start();
        Game.Do("tap rateSlider/plusButton");
        Assert.Contains("\"content\":2", bot.Player.WaitFor(1004));
        Game.Do("slide rateSlider 5");
        Assert.Contains("\"content\":5", bot.Player.WaitFor(1004));
        var controller = Object.FindObjectOfType<GameController>();
        float[] wins = GameController.CalculateWin(5, controller.SecondPlayerDices);
        Assert.True(Game.Shows("highRateWinText \"" + wins[1].Amount() + "\""));
        // A side whose winning the opponent's 100 cannot pay is closed.
        bool high = wins[1] <= 100;
        Assert.Equal(wins[0] > 100, EngineHost.Screen().Contains("loButton [button] (disabled)"));
        Game.Do(high ? "tap hiButton" : "tap loButton");
        float win = wins[high ? 1 : 0];
        // The player's roll decides: a win pays the winning, a loss costs the rate.
        Assert.True(Game.Shows("winPopup/money", 20));
        bool won = high ? controller.FirstPlayerDices > controller.SecondPlayerDices : controller.FirstPlayerDices < controller.SecondPlayerDices;
        Assert.True(Game.Shows("firstPlayerMoneyText \"" + (won ? 100 + win : 95).Amount() + "\""));
        Assert.True(Game.Shows("movesIndexText \"" + Text("Move") + " 2" + Text("From") + "4\"", 20));

        // The bot bets at rate 2; the player's next move starts from that rate, shown and bet alike.
        bot.Rate = 2;
        Assert.True(EngineHost.RunUntil(() => controller.game.currentMoveIndex == 2 && controller.game.gameState == "Bet", 30));
        Assert.True(Game.Shows("rateText \"2\""), EngineHost.Screen());
        Assert.Equal(2, controller.game.playerRate);
        Assert.True(Game.Shows("highRateWinText \"" + GameController.CalculateWin(2, controller.SecondPlayerDices)[1].Amount() + "\""));
    }

    /// <summary>
    /// The player types "5" into the random input when it shows, and bets High on each of its
    /// moves, until done.
    /// </summary>
    private static bool PlayUntil(System.Func<bool> done, float seconds = 60)
    {
        var controller = Object.FindObjectOfType<GameController>();
        return EngineHost.RunUntil(() =>
        {
            if (Object.FindObjectOfType<RandomInput>() != null)
            {
                Game.Do("tap key5");
                Game.Do("tap keyboard/returnButton");
            }
            if (!done() && controller.game.gameState == "Bet" && controller.LocalPlayerIsMoving && controller.HighWin > 0)
            {
                Game.Do("tap hiButton");
                EngineHost.Run(1);
            }
            return done();
        }, seconds);
    }

    [Fact]
    public void APlayerBelowItsBankAddsMoneyWithinItsRange()
    {
        using var bot = new Bot("+79005555021", "incoming");
        CreateAndLetJoin("+79005555022", bot, rngInput: true);
        // Each opponent's roll is a 7, the player's a 4 and the bot's an 8: both bets of 1 on High
        // cost the player 1.
        bot.Secret = game => SecretFor(game.gameState == "OpponentRoll" ? 7 : game.firstPlayerIsMoving ? 4 : 8);
        Start();
        var controller = Object.FindObjectOfType<GameController>();
        // On its own move, so that no result changes the amount meanwhile.
        Assert.True(PlayUntil(() => controller.game.firstPlayerAmount < 100 && controller.game.gameState == "Bet" && controller.LocalPlayerIsMoving, 40));
        float amount = controller.game.firstPlayerAmount;
        Game.Do("tap addMoneyButton");
        Assert.True(Game.Shows("addMoneyPopup/addButton"));
        // The whole units up to the bank; the amount is topped up to the bank.
        Assert.True(Game.Shows("addMoneyPopup/moneySlider [slider " + (100 - (int)amount) + "]"));
        Game.Do("tap addMoneyPopup/addButton");
        Assert.True(EngineHost.RunUntil(() => controller.game.firstPlayerAmount == 100, 10));
        Assert.True(EngineHost.RunUntil(() => System.Math.Abs(bot.LastHighLow.firstPlayerReservedAmount - (200 - amount)) < 0.01f, 10));
    }

    [Fact]
    public void APlayerLeftBelowOneIsOfferedATopUpWithItsTimerAndDecliningItEndsTheGame()
    {
        using var bot = new Bot("+79005555081", "incoming");
        CreateAndLetJoin("+79005555082", bot, rngInput: true);
        // Each opponent's roll is a 7 and each mover's a 4: a bet on High loses.
        bot.Secret = game => SecretFor(game.gameState == "OpponentRoll" ? 7 : 4);
        Start();
        var controller = Object.FindObjectOfType<GameController>();
        Game.Do("slide rateSlider 40");
        // The player loses 40, and the bot 1 on its move: the player has 61 and the bot 139.
        Assert.True(PlayUntil(() => controller.game.currentMoveIndex == 2 && controller.game.gameState == "Bet" && controller.HighWin > 0, 40));
        // The slider's bound is the mover's amount, below the bank, whose winning the bot can pay.
        Assert.EndsWith("to 61", EngineHost.Command("slide rateSlider 1000"));
        Assert.True(PlayUntil(() => EngineHost.Screen().Contains("addMoneyWithTimerPopup/cancelButton"), 20));
        Assert.Equal(0, bot.LastHighLow.firstPlayerAmount);
        // The popup declines by itself in 30 s.
        Assert.Matches("addMoneyWithTimerPopup/autoCancelTimer/Text \"0:(30|29)\"", EngineHost.Screen());
        Game.Do("tap addMoneyWithTimerPopup/cancelButton");
        Assert.True(Game.Shows("gameOverPopup/message \"" + Text("FirstRanOutFunds") + "\"", 10));
    }

    [Fact]
    public void WithAutoAddOnAPlayerOutOfMoneyTopsItselfUpToTheBank()
    {
        using var bot = new Bot("+79005555091", "incoming");
        CreateAndLetJoin("+79005555092", bot, rngInput: true);
        bot.Secret = game => SecretFor(game.gameState == "OpponentRoll" ? 7 : 4);
        Game.Do("tap HighLowGameOptionsScreen/autoAddMoneyToggle");
        Start();
        // The player's whole 100 on High loses; it puts 100 more into the game by itself.
        Game.Do("slide rateSlider 100");
        Assert.True(PlayUntil(() => bot.LastHighLow.firstPlayerReservedAmount == 200, 30));
        Assert.True(Game.Shows("firstPlayerMoneyText \"100\""));
        Assert.DoesNotContain("addMoneyWithTimerPopup", EngineHost.Screen());
    }

    [Fact]
    public void TheMoversRollWithTheOpponentsSumIsRolledAgainAndItsPopupSaysSo()
    {
        using var bot = new Bot("+79005555101", "incoming");
        CreateAndLetJoin("+79005555102", bot, rngInput: true);
        // The opponent's roll and the mover's first roll are 7s, the mover's second an 8.
        bot.Secret = game => SecretFor(game.rngGenIndex == 3 ? 8 : 7);
        Start();
        Assert.True(PlayUntil(() => EngineHost.Screen().Contains("rerollPopup/playerRollInfoText \"" + Text("SameAmount") + "\""), 20));
        // The player's bet of 1 on High wins with the 8.
        Assert.True(PlayUntil(() => EngineHost.Screen().Contains("firstPlayerMoneyText \"101\""), 20));
    }

    [Fact]
    public void AfterTheLastMoveTheGameOverPopupShowsBothPlayersAndARevengeStartsANewGame()
    {
        using var bot = new Bot("+79005555031", "incoming");
        long gameId = CreateAndLetJoin("+79005555032", bot, 2);
        Start();
        Assert.True(PlayUntil(() => EngineHost.Screen().Contains("gameOverPopup/revengeButton [button]"), 120));
        string screen = EngineHost.Screen();
        Assert.Contains("gameOverPopup/message \"" + Text("EndedUpMoves") + "\"", screen);
        Assert.Contains("gameOverPopup/moves \"" + Text("MoveB") + "\\n2/2\"", screen);
        bool won = bot.LastHighLow.firstPlayerAmount > bot.LastHighLow.secondPlayerAmount;
        Assert.Contains("firstPlayerInfo/playerReason \"" + Text(won ? "Wins2" : "Loses") + "\"", screen);
        Assert.Contains("secondPlayerInfo/playerName \"Player" + bot.Player.Id + "\"", screen);

        Game.Do("tap gameOverPopup/revengeButton");
        Assert.True(EngineHost.RunUntil(() => bot.LastHighLow.gameState == "InitiatorRevenge", 10));
        bot.Send(1025, "");
        long next = long.Parse(Regex.Match(bot.Player.WaitFor(1025), "\"content\":\"(\\d+)").Groups[1].Value);
        Assert.Equal(gameId + 1, next);
        bot.Enter(next);
        Assert.True(Game.Shows("gameIdText \"ID: " + next + "\""));
        Assert.True(Game.Shows("firstPlayerMoneyText \"100\"", 20));
    }

    [Fact]
    public void LeavingMidGameLosesTheAmountInTheGameToTheOpponentAndAJoinToTheEndedGameSaysSo()
    {
        using var bot = new Bot("+79005555041", "incoming");
        long gameId = CreateAndLetJoin("+79005555042", bot);
        Start();
        Game.Do("tap exitGameButton");
        Assert.True(Game.Shows("exitPopup/balance \"100\""));
        Game.Do("tap exitPopup/confirmButton");
        Assert.True(Game.Shows("gameOverPopup/message \"" + Text("FirstPlayerLeft") + "\"", 10));
        Assert.Contains("firstPlayerInfo/playerReason \"" + Text("LeftTheGame") + "\"", EngineHost.Screen());
        Assert.Equal(200, bot.LastHighLow.secondPlayerAmount);
        Assert.Equal(HighLowEndGameReason.FIRST_PLAYER_LEFT_GAME, bot.LastHighLow.endGameReason);
        // Each end reason has its text; any other keeps "GameOver2".
        var ui = Object.FindObjectOfType<HighLowGame.UIController>();
        foreach (var (reason, key) in new[] { (1, "EndedUpMoves"), (3, "FirstRanOutFunds"), (4, "SecondRanOutFunds"), (5, "FirstNoMoneyForMove"), (6, "SecondNoMoneyForMove"), (8, "SecondPlayerLeft"), (2, "GameOver2") })
        {
            ui.SetEndGameMessage(reason);
            Assert.Contains("gameOverPopup/message \"" + Text(key) + "\"", EngineHost.Screen());
        }

        // A join to the ended game, as a restarted client's return makes it, is told the loss.
        Assert.True(EngineHost.RunUntil(() => !EngineHost.Screen().Contains("exitButton [button] (disabled)"), 10));
        Game.Do("tap gameOverPopup/exitButton");
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "menu", 10));
        Object.FindObjectOfType<RalvevexLobbyMessagesHandler>().JoinGame(gameId, 101, 2);
        Assert.True(Game.Shows("InfoPopup", 10));
        Assert.Contains(Text("Different.UnableToConnectGame") + gameId + "\\n" + Text("You") + "  " + Text("Lose") + ".", EngineHost.Screen());
    }

    [Fact]
    public void TheOpponentsDisconnectShowsItsPopupWithItsTimer()
    {
        var bot = new Bot("+79005555051", "incoming");
        CreateAndLetJoin("+79005555052", bot);
        Start();
        bot.Dispose();
        Assert.True(Game.Shows("opponentDisconnectedPopup/disconnectTimer", 20));
    }

    [Fact]
    public void TheOptionsAreKeptAndTheRandomInputRowShowsOnlyWithItsPurchase()
    {
        using var bot = new Bot("+79005555061", "incoming");
        CreateAndLetJoin("+79005555062", bot);
        Start();
        Game.Do("tap optionsButton");
        Assert.True(Game.Shows("HighLowGameOptionsScreen/autoAddMoneyToggle [ ]"));
        Assert.DoesNotContain("rngInputRow", EngineHost.Screen());
        Game.Do("tap HighLowGameOptionsScreen/autoAddMoneyToggle");
        Game.Do("tap HighLowGameOptionsScreen/vibrateToggle");
        Assert.True(ApplicationSettings.GetAutoAddMoneyOption());
        Assert.Equal(ApplicationSettings.GetVibrateOption(), EngineHost.Screen().Contains("vibrateToggle [x]"));
        Assert.True(Game.Shows("addMoneyButton/buttonText \"" + Text("AutoBuy") + "\""));
    }

    [Fact]
    public void AGameInTheLobbyShowsTheMoversWinOrLossByTheSumsOfTheDice()
    {
        using var first = new Bot("+79005555071", "incoming");
        using var second = new Bot("+79005555072", "incoming");
        first.Player.Send("incoming", "\"action_id\":2,\"bank\":100,\"movesCount\":4,\"currencyCode\":2");
        long gameId = long.Parse(Regex.Match(first.Player.WaitFor(2), "\"content\":(\\d+)").Groups[1].Value);
        first.Enter(gameId);
        second.Join(gameId);
        Assert.True(EngineHost.RunUntil(() => first.LastHighLow?.gameState == "OpponentConfirmation", 10));
        first.Send(1012, "");
        LobbyTests.OpenLobby(Game.SignUp("+79005555073"), "ralvevexGameButton");
        Assert.True(EngineHost.RunUntil(() => first.LastHighLow.gameState == "Result", 30));
        var game = first.LastHighLow;
        // The first move is the creator's, a bet of 1 on High.
        bool won = game.gameRngData.rng_result_2 / 10 + game.gameRngData.rng_result_2 % 10 > game.gameRngData.rng_result_1 / 10 + game.gameRngData.rng_result_1 % 10;
        string row = @"highLowGameInProcess\(Clone\)(#\d+)?/firstPlayerRate " + Regex.Escape("\"" + (won ? Text("Winning") + ": " + game.winning : Text("LoseL") + ": 1") + "\"");
        Assert.True(EngineHost.RunUntil(() => Regex.IsMatch(EngineHost.Screen(), row), 10));
    }

    [Fact]
    public void TheWinsOfABetAreTheFairOddsOfTheOpponentsRollTruncatedToCents()
    {
        Assert.Equal(new[] { 10f, 10f }, GameController.CalculateWin(10, 7));
        // Against a 4, Low wins only on 2 or 3 (3 of 36 rolls) and pays 30 to 3; High pays 3 to 30.
        Assert.Equal(new[] { 99.99f, 1f }, GameController.CalculateWin(10, 4));
        // Against a 2 Low never wins, against a 12 High: no amount pays its winning, so its side is closed.
        Assert.Equal(new[] { float.PositiveInfinity, 0f }, GameController.CalculateWin(10, 2));
        Assert.Equal(new[] { 0f, float.PositiveInfinity }, GameController.CalculateWin(10, 12));
        Assert.Equal(3.14f, GameController.Truncate(3.149f));
        Assert.Equal(-3.14f, GameController.Truncate(-3.149f));
    }
}
