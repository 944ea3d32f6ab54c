/*
 * Exercises the club game lobbies through the UI, with Player objects acting as other users who
 * send raw action messages to the server queues. OpenLobby goes from signup through club 101 to a
 * game type's list. Row and Place parse EngineHost.Screen's text, so they rely on rows sitting
 * under a rooms/ path and on later rows of one kind carrying a #n suffix. FilterErrors walks an
 * open filter through its three validation errors. Two tests skip the server and feed SBLobbyGame
 * objects built by Lobby straight into the handlers' OnRoomListUpdate to check caching, ordering
 * and the saved filter.
 */
using System;
using Object = UnityEngine.Object;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using LongBackgammon;
using ShortBackgammon;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The games lobby of each game type inside a club: its lists, filters and create popups, joining and
/// watching, with other players sending their own messages to the game server stand-in.
/// </summary>
public class LobbyTests
{
    /// <summary>
    /// Opens the games list of that type (its game-type button) in club 101.
    /// </summary>
    public static void OpenLobby(string hash, string typeButton)
    {
        // Goes through the clubs screen each time, so it also works when called again from a game
        // scene.
        ClubsTests.OpenClubs(hash, 101);
        Assert.True(Game.Shows("clubItem(Clone)"));
        Game.Do("tap enterClubButton");
        Assert.True(Game.Shows(typeButton), EngineHost.Screen());
        Game.Do("tap " + typeButton);
        // The connection wait at the end lets the lobby's first messages reach a consumer before
        // the caller publishes or expects updates.
        Assert.True(EngineHost.RunUntil(() => AMQPConnectionManager.Instance.IsConnected, 20));
    }

    private static bool ActiveScene(string name)
    {
        // Scene loads finish over later frames, so the name is polled for up to 10 s.
        return EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == name, 10);
    }

    /// <summary>
    /// The path of the shown row whose rate is that.
    /// </summary>
    public static string Row(string rate)
    {
        // Matching up to the '<' after the rate keeps rate "1" from matching a row that shows
        // "12".
        Assert.True(Game.Shows("/startRate \"" + rate + "<"));
        // Group 1 is the row's path up to its rooms/ segment and the name after it: for a line
        // ending in "rooms/X#2/startRate \"9<" it returns the path through "rooms/X#2", which
        // callers tap or hand to Place.
        return Regex.Match(EngineHost.Screen(), @"(\S*rooms/[^/\s]+)/startRate """ + rate + "<").Groups[1].Value;
    }

    /// <summary>
    /// The place of the row with that rate among the rows of its kind.
    /// </summary>
    private static int Place(string rate)
    {
        string row = Row(rate);
        // For "rooms/X#3" the number after the last '#' gives 3; a name without '#' is the first
        // row of its kind and counts as 1.
        return row.Contains("#") ? int.Parse(row.Substring(row.LastIndexOf('#') + 1)) : 1;
    }

    private static bool Gone(string rate)
    {
        // Lobby updates arrive asynchronously, so the vanishing of the rate is polled for up to 5
        // s.
        return EngineHost.RunUntil(() => !EngineHost.Screen().Contains("/startRate \"" + rate + "<"), 5);
    }

    /// <summary>
    /// Gives the open filter its three errors in turn; it is left with a rate of at most 5, the
    /// cube range 4 to 4 and the points 5 to 5.
    /// </summary>
    private static void FilterErrors(string filter)
    {
        // A min of 6 above a max of 5 is the first error applyFilterButton reports.
        Game.Do("type " + filter + "/minRateInput 6");
        Game.Do("type " + filter + "/maxRateInput 5");
        Game.Do("tap " + filter + "/applyFilterButton");
        Assert.True(Game.Shows("InfoPopup/messageText \"" + Text("Popups.MinRateGreater") + "\""));
        Game.Do("tap okButton");
        // Emptying min removes the rate error and leaves max 5 in place.
        Game.Do("type " + filter + "/minRateInput ");
        // These two taps put the from value above the to value, which applying rejects with
        // MinCalculationGreater.
        Game.Do("tap " + filter + "/proschetFromButton");
        Game.Do("tap " + filter + "/proschetToButton");
        Game.Do("tap " + filter + "/applyFilterButton");
        Assert.True(Game.Shows("InfoPopup/messageText \"" + Text("Popups.MinCalculationGreater") + "\""));
        Game.Do("tap okButton");
        // Four more from taps bring the range to the state the summary names before the points
        // check.
        for (int i = 0; i < 4; i++)
        {
            Game.Do("tap " + filter + "/proschetFromButton");
        }
        Game.Do("tap " + filter + "/pointsCountMinButton");
        Game.Do("tap " + filter + "/pointsCountMaxButton");
        Game.Do("tap " + filter + "/applyFilterButton");
        Assert.True(Game.Shows("InfoPopup/messageText \"" + Text("Popups.MinPointsCountGreater") + "\""));
        Game.Do("tap okButton");
        // A last max tap lifts the points max so the filter is left valid for the caller's own
        // apply.
        Game.Do("tap " + filter + "/pointsCountMaxButton");
    }

    private static string Text(string key)
    {
        // Expected texts come from the loaded dictionary, so the asserts hold whichever language
        // the game runs in.
        return LocalizationManager.LangDictionary[key];
    }

    [Fact]
    public void ShortBackgammonLobbyListsByCurrencyLiveAndThroughItsFilter()
    {
        using var other = new Player("+79005552001");
        // This gold game exists before the lobby opens, so it comes in the initial list rather
        // than as a live update.
        other.CreateBackgammon("incoming-sb", 21, GameCurrencyCode.GOLD);
        OpenLobby(Game.SignUp("+79005552002"), "shortBackgammonGameButton");
        Row("21");

        Game.Do("tap diamondsTab");
        Assert.True(Gone("21"));
        // Both diamond games are created while the list is open, which checks live updates; the
        // rate 3 game must be placed before the rate 9 one.
        long cheap = other.CreateBackgammon("incoming-sb", 3, GameCurrencyCode.DIAMONDS);
        other.CreateBackgammon("incoming-sb", 9, GameCurrencyCode.DIAMONDS);
        Assert.True(Place("3") < Place("9"));

        Game.Do("tap filterButton");
        FilterErrors("ShortBackgammonGamesFilter");
        // The filter left with max rate 5 hides 9 and keeps 3, and it is saved as JSON under
        // SBGamesFilterData.
        Game.Do("tap ShortBackgammonGamesFilter/applyFilterButton");
        Assert.True(Gone("9"));
        Row("3");
        Assert.Contains("\"MaxRate\":5", PlayerPrefs.GetString("SBGamesFilterData"));
        Assert.Contains("filterIsEnabled \"filter on\"", EngineHost.Screen());
        Game.Do("tap filterButton");
        // Reset clears the saved filter, so rate 9 shows again.
        Game.Do("tap ShortBackgammonGamesFilter/resetFilterButton");
        Assert.True(Game.Shows("InfoPopup/messageText \"" + Text("Popups.FilterWasReset") + "\""));
        Row("9");

        // Taken by a third player, the game leaves the list.
        using var third = new Player("+79005552003");
        // Action 3 joins the game by id; currency_code 1 matches the diamond games created above.
        third.Send("incoming-sb", "\"action_id\":3,\"game_id\":" + cheap + ",\"currency_code\":1");
        // WaitFor(3) returns the server's reply to the join, which must succeed before the list is
        // checked.
        string joined = third.WaitFor(3);
        Assert.True(joined.Contains("\"success\":true"), joined);
        Assert.True(Gone("3"));
        Row("9");
    }

    [Fact]
    public void LongBackgammonAndHighLowLobbiesListTheirOwnGames()
    {
        using var other = new Player("+79005552011");
        other.CreateBackgammon("incoming-lb", 7, GameCurrencyCode.DIAMONDS);
        // Action 2 on the plain incoming queue creates a game with bank 6, and waiting for its
        // reply makes sure it exists before the lobby opens.
        other.Send("incoming", "\"action_id\":2,\"bank\":6,\"movesCount\":5,\"currencyCode\":1");
        other.WaitFor(2);
        OpenLobby(Game.SignUp("+79005552012"), "backgammonGameButton");
        Game.Do("tap diamondsTab");
        Row("7");
        // The long lobby must not bring up the short lobby's list component.
        Assert.Null(Object.FindObjectOfType<ShortBackgammon.ShortBackgammonGamesList>());

        Game.Do("tap filterButton");
        // The long lobby's filter is GamesFilter and is saved under GamesFilterData.
        FilterErrors("GamesFilter");
        Game.Do("tap GamesFilter/applyFilterButton");
        Assert.True(Gone("7"));
        Assert.Contains("\"MaxRate\":5", PlayerPrefs.GetString("GamesFilterData"));

        Game.Do("tap panelClub/backButton");
        Game.Do("tap ralvevexGameButton");
        Game.Do("tap diamondsTab");
        Assert.True(Game.Shows("highLowGame(Clone)/bankText \"6\""));
        // The third game type's list has no filter button.
        Assert.DoesNotContain("filterButton", EngineHost.Screen());
    }

    [Fact]
    public void CreateAGameOfEachTypeFromItsPopup()
    {
        using var watcher = new Player("+79005552021");
        // The watcher receives long-lobby updates, read below as action 11, to check what the
        // popup sent.
        watcher.WatchLobby("incoming-lb");
        string hash = Game.SignUp("+79005552022");
        OpenLobby(hash, "shortBackgammonGameButton");
        Game.Do("tap createGameButton");
        // A rate beyond the new user's funds is refused with the NO_FUNDS text.
        Game.Do("type CreateGameShortBackgammonPopup/rateInput 100000");
        Game.Do("tap CreateGameShortBackgammonPopup/createButton");
        Assert.True(Game.Shows("InfoPopup/messageText \"" + Text("ResponseCodes.NO_FUNDS") + "\""));
        Game.Do("tap okButton");
        Game.Do("tap createGameButton");
        Game.Do("type CreateGameShortBackgammonPopup/rateInput 15");
        Game.Do("tap CreateGameShortBackgammonPopup/createButton");
        Assert.True(ActiveScene("ShortBackgammonGameScene"));
        // A non-empty stored id shows the short game was created and entered.
        Assert.NotEqual("", PlayerPrefs.GetString("lastShortBackgammonGameId"));

        OpenLobby(hash, "backgammonGameButton");
        Game.Do("tap createGameButton");
        // Create stays disabled until the rate is a number above 0.
        Game.Do("type CreateGameLongBackgammonPopup/rateInput 0");
        // Command returns a description of what happened; a disabled button is reported as "is
        // disabled" and is not tapped.
        Assert.EndsWith("is disabled", EngineHost.Command("tap CreateGameLongBackgammonPopup/createButton"));
        Game.Do("type CreateGameLongBackgammonPopup/rateInput 25");
        Game.Do("type CreateGameLongBackgammonPopup/rateFactorInput 8");
        Game.Do("tap CreateGameLongBackgammonPopup/createButton");
        Assert.True(ActiveScene("LongBackgammonGameScene"));
        string update = watcher.WaitFor(11);
        Assert.Contains("\"startRate\":25", update);
        Assert.Contains("\"maxRateFactor\":8", update);
        // The comma after the id keeps it from matching a longer id that starts with the same
        // digits.
        Assert.Contains("\"game_id\":" + PlayerPrefs.GetString("lastLongBackgammonGameId") + ",", update);

        OpenLobby(hash, "ralvevexGameButton");
        Game.Do("tap createGameButton");
        Game.Do("type CreateGameHighLowPopup/rateInput 5");
        // A rate alone is not enough here; the button stays disabled until a moves count is typed.
        Assert.EndsWith("is disabled", EngineHost.Command("tap CreateGameHighLowPopup/createButton"));
        Game.Do("type CreateGameHighLowPopup/movesCountInput 3");
        Game.Do("tap CreateGameHighLowPopup/createButton");
        Assert.True(ActiveScene("HighLowGameScene"));
        Assert.NotEqual("", PlayerPrefs.GetString("lastHighLowGameId"));
    }

    [Fact]
    public void JoinAWaitingGameWatchOneInProgressAndARefusedJoin()
    {
        using var first = new Player("+79005552031");
        using var second = new Player("+79005552032");
        long waiting = first.CreateBackgammon("incoming-sb", 12, GameCurrencyCode.GOLD);
        long playing = second.CreateBackgammon("incoming-sb", 13, GameCurrencyCode.GOLD);
        long secret = second.CreateBackgammon("incoming-sb", 14, GameCurrencyCode.GOLD, ",\"private_game\":true");
        // The first player joins the rate 13 and rate 14 games so both are in progress, while the
        // rate 12 game stays waiting.
        foreach (long game in new[] { playing, secret })
        {
            // currency_code 2 matches the gold games created above.
            first.Send("incoming-sb", "\"action_id\":3,\"game_id\":" + game + ",\"currency_code\":2");
            first.WaitFor(3);
            // Both enter the game, as the game scene does, before the creator confirms.
            foreach (var player in new[] { first, second })
            {
                player.Send("incoming-sb", "\"action_id\":1003,\"game_id\":" + game + ",\"content\":\"salt" + player.Id + "\"");
            }
            // Action 1012 from the creator confirms the joiner, taking the game out of its waiting
            // state.
            second.Send("incoming-sb", "\"action_id\":1012,\"game_id\":" + game);
        }
        string hash = Game.SignUp("+79005552033");
        OpenLobby(hash, "shortBackgammonGameButton");
        // Tapping the private game's row is refused with the PrivateRoom text.
        Game.Do("tap " + Row("14"));
        Assert.True(Game.Shows("InfoPopup/messageText \"" + Text("Clubs.PrivateRoom") + "\""), EngineHost.Screen());
        Game.Do("tap okButton");

        Game.Do("tap " + Row("12"));
        Assert.True(Game.Shows("ConfirmDialog/messageText \"" + Text("Clubs.StartParty") + "?\""));
        // The second player takes the waiting game between the user's tap and confirm, so the
        // confirm below must fail.
        second.Send("incoming-sb", "\"action_id\":3,\"game_id\":" + waiting + ",\"currency_code\":2");
        second.WaitFor(3);
        Game.Do("tap confirmButton");
        // The failure text ends with the game's id, and the user stays in the menu scene.
        Assert.True(Game.Shows("InfoPopup/messageText \"" + Text("Different.UnableToConnectGame") + waiting));
        Assert.Equal("menu", SceneManager.GetActiveScene().name);
        Game.Do("tap okButton");
        Assert.True(Gone("12"));
        Assert.DoesNotContain("(disabled)", EngineHost.Screen());

        // A game in progress offers watching instead of joining, and its id is stored as the
        // spectator id.
        Game.Do("tap " + Row("13"));
        Assert.True(Game.Shows("ConfirmDialog/messageText \"" + Text("Clubs.EnterAsObserver") + "?\""));
        Game.Do("tap confirmButton");
        Assert.True(ActiveScene("ShortBackgammonGameScene"));
        Assert.Equal(playing.ToString(), PlayerPrefs.GetString("lastShortBackgammonSpectatorGameId"));

        // A fresh waiting game is joined normally and stored as the player's last game.
        long open = first.CreateBackgammon("incoming-sb", 11, GameCurrencyCode.GOLD);
        OpenLobby(hash, "shortBackgammonGameButton");
        Game.Do("tap " + Row("11"));
        Game.Do("tap confirmButton");
        Assert.True(ActiveScene("ShortBackgammonGameScene"));
        Assert.Equal(open.ToString(), PlayerPrefs.GetString("lastShortBackgammonGameId"));
    }

    [Fact]
    public void SubscriptionBadgeCountsTheSelectedGameTypesSubscriptions()
    {
        // The data file gives this phone two short and one long backgammon subscription.
        OpenLobby(Game.SignUp("+79000000003"), "shortBackgammonGameButton");
        Game.Do("tap diamondsTab");
        // The badge counts only the selected game type, 2 here and 1 after switching to long
        // backgammon.
        Assert.True(Game.Shows("subscribtionButton/badge/count \"2\""));
        Game.Do("tap panelClub/backButton");
        Game.Do("tap backgammonGameButton");
        Game.Do("tap diamondsTab");
        Assert.True(Game.Shows("subscribtionButton/badge/count \"1\""));
    }

    [Fact]
    public void CreatePopupCyclesTheCapAndComposesTheGame()
    {
        using var watcher = new Player("+79005552041");
        watcher.WatchLobby("incoming-sb");
        string hash = Game.SignUp("+79005552042");
        OpenLobby(hash, "shortBackgammonGameButton");
        Game.Do("tap createGameButton");
        Game.Do("type CreateGameShortBackgammonPopup/rateInput 2");
        // Typing rate 2 updates the label below it to the Calculation text with 24 on a new line.
        Assert.True(Game.Shows("CreateGameShortBackgammonPopup/proschet \"" + Text("Calculation") + "\\n24\""));
        Game.Do("tap CreateGameShortBackgammonPopup/doublingToggle");
        // With doubling on, each daviButton tap moves the cap along 8, 16, 32, 64 and then wraps
        // to 4, so six taps end on 8, the maxRateFactor the watcher then sees.
        foreach (int cap in new[] { 8, 16, 32, 64, 4, 8 })
        {
            Game.Do("tap daviButton");
            Assert.Contains("toggles2/daviCount \"x" + cap + "\"", EngineHost.Screen());
        }
        Game.Do("tap jacobyToggle");
        Game.Do("tap CreateGameShortBackgammonPopup/createButton");
        Assert.True(ActiveScene("ShortBackgammonGameScene"));
        string game = watcher.WaitFor(11);
        Assert.True(game.Contains("\"currency\":2,"), game);
        Assert.Contains("\"maxRateFactor\":8,", game);
        Assert.Contains("\"jacobyRule\":true,", game);
        // A game that is not a match is sent with maxPoints 0.
        Assert.Contains("\"maxPoints\":0}", game);

        // A match: diamonds, the slider's odd points, and without doubling a cap of 1.
        OpenLobby(hash, "shortBackgammonGameButton");
        Game.Do("tap createGameButton");
        Game.Do("tap matchTab");
        Game.Do("type CreateGameShortBackgammonPopup/rateInput 2");
        // The command's reply gives the full slider path, and slider value 6 yields the maxPoints
        // 7 asserted below.
        Assert.Equal("slid Canvas/Popups/CreateGameShortBackgammonPopup/matchPointsContainer/pointsSlider/slider to 6", EngineHost.Command("slide pointsSlider/slider 6"));
        Game.Do("tap CreateGameShortBackgammonPopup/createButton");
        Assert.True(ActiveScene("ShortBackgammonGameScene"));
        game = watcher.WaitFor(11);
        Assert.Contains("\"currency\":1,", game);
        Assert.Contains("\"maxRateFactor\":1,", game);
        Assert.Contains("\"jacobyRule\":false,", game);
        Assert.Contains("\"maxPoints\":7}", game);
        // The chosen currency is also kept under sb_currency for the next popup.
        Assert.Equal(GameCurrencyCode.DIAMONDS, PlayerPrefs.GetInt("sb_currency"));
    }

    /// <summary>
    /// Builds a lobby entry as server JSON: status 0, visible, one initiating gamer. By default it
    /// is a waiting game in currency 1 with cap 4 and 0 match points.
    /// </summary>
    private static SBLobbyGame Lobby(long id, float rate, string state = "OpponentWaiting", int factor = 4, int points = 0, int currency = 1)
    {
        return JsonUtility.FromJson<SBLobbyGame>("{\"game_id\":" + id + ",\"status\":0,\"visible\":true,\"currency\":" + currency + ",\"startRate\":" + rate
            + ",\"maxRateFactor\":" + factor + ",\"gameState\":\"" + state + "\",\"matchData\":{\"maxPoints\":" + points + "},\"participants\":[{\"user_id\":1,\"gamer\":true,\"initiator\":true}]}");
    }

    [Fact]
    public void BackgammonLobbyCachesDropEndedConfirmingAndHiddenGamesByIdAndCurrency()
    {
        Game.Start();
        var shortLobby = Object.FindObjectOfType<ShortBackgammonLobbyMessageHandler>();
        var longLobby = Object.FindObjectOfType<LongBackgammonLobbyMessageHandler>();
        // The same checks run on the short and long handlers, pairing each one's merge method with
        // its cache list.
        foreach (var (merge, cache) in new (Action<SBLobbyGame[]>, List<SBLobbyGame>)[] { (shortLobby.OnRoomListUpdate, shortLobby.cachedGames), (longLobby.OnRoomListUpdate, longLobby.cachedGames) })
        {
            merge(new[] { Lobby(1, 5), Lobby(1, 6, currency: 2), Lobby(2, 7) });
            // Entries are keyed by id and currency: (1, currency 2) and 2 stay, and rate 8
            // replaces rate 5 of (1, currency 1) at the end, giving 6, 7, 8.
            merge(new[] { Lobby(1, 8) });
            Assert.Equal(new[] { 6f, 7f, 8f }, cache.ConvertAll(g => g.startRate).ToArray());

            var ended = Lobby(2, 7);
            ended.status = 1;
            var hidden = Lobby(1, 6, currency: 2);
            hidden.visible = false;
            // An ended game (status 1), one in OpponentConfirmation and a hidden one are each
            // removed, leaving the cache empty.
            merge(new[] { ended, Lobby(1, 8, "OpponentConfirmation"), hidden });
            Assert.Empty(cache);
        }
    }

    [Fact]
    public void ShortBackgammonListOrdersWaitingGamesFirstAndAppliesItsSavedFilter()
    {
        OpenLobby(Game.SignUp("+79005552051"), "shortBackgammonGameButton");
        Game.Do("tap diamondsTab");
        var lobby = Object.FindObjectOfType<ShortBackgammonLobbyMessageHandler>();
        // No frame runs from here on, so the server's next lobby reply cannot replace these games.
        lobby.OnRoomListUpdate(new[] { Lobby(9000, 41, "PlayerMove"), Lobby(9002, 42), Lobby(9001, 43), Lobby(9003, 44, factor: 1), Lobby(9004, 45, points: 5), Lobby(9005, 46, currency: 2) });
        // The places of these rates must rise in this order: 43, 42, 44 and last the in-play 41.
        var order = new[] { "43", "42", "44", "41" }.Select(Place).ToArray();
        Assert.Equal(order.OrderBy(i => i), order);
        Assert.DoesNotContain("startRate \"46<", EngineHost.Screen());

        // Only PointsCountMin 7 is set beside enabling the filter, with the no-doubling and
        // in-process options off.
        var filter = new ShortBackgammonGamesFilterData { Enabled = true, NoDoubling = false, InProcess = false, PointsCountMin = 7 };
        PlayerPrefs.SetString("SBGamesFilterData", JsonUtility.ToJson(filter));
        // UpdateRooms is called directly so the saved filter applies to the cached games at once.
        Object.FindObjectOfType<GamesLobbyList>().UpdateRooms();
        string screen = EngineHost.Screen();
        // Kept are 42 and 43; the in-play 41, the cap-1 44 and the 5-point 45 are dropped.
        Assert.Contains("startRate \"42<", screen);
        Assert.Contains("startRate \"43<", screen);
        Assert.DoesNotContain("startRate \"41<", screen);
        Assert.DoesNotContain("startRate \"44<", screen);
        Assert.DoesNotContain("startRate \"45", screen);
    }
}
