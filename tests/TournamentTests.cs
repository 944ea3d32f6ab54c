using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using ShortBackgammon;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Xunit;

/// <summary>
/// Tournaments: the club's hall and lobby, registration, the tournament's games against bots, the
/// tours with their rebuy break, the prize, a delayed or cancelled start, watching and the history,
/// with the game server stand-in holding the tests' own tournaments.
/// </summary>
public class TournamentTests
{
    private static string Text(string key)
    {
        return LocalizationManager.LangDictionary[key];
    }

    /// <summary>
    /// A short backgammon tournament of single games, its start that many seconds from now.
    /// </summary>
    private static void AddCup(long id, int startIn, float entry = 5, int minPlayers = 2, int delay = 0, bool rebuy = false, int remind = 0, int breakTime = 8, string prizes = "[100,50]")
    {
        Game.AddTournament("{\"tournament_id\":" + id + ",\"name\":\"Cup " + id + "\",\"game_type\":3,\"match_points\":0,\"enter_amount\":" + entry + ",\"start_in\":" + startIn
            + ",\"rebuy\":" + (rebuy ? "true" : "false") + ",\"rebuy_cost\":5,\"prizes\":" + prizes + ",\"min_players\":" + minPlayers + ",\"delay\":" + delay + ",\"remind\":" + remind + ",\"break_time\":" + breakTime + "}");
    }

    /// <summary>
    /// Signs the phone up and opens its club's tournament hall, up to the tap on the hall's button.
    /// </summary>
    internal static string EnterClub(string phone)
    {
        string hash = Game.SignUp(phone);
        ClubsTests.OpenClubs(hash, 101);
        Assert.True(Game.Shows("clubItem(Clone)"));
        Game.Do("tap enterClubButton");
        Assert.True(Game.Shows("tournamentLobbyButton"), EngineHost.Screen());
        Assert.True(EngineHost.RunUntil(() => AMQPConnectionManager.Instance.IsConnected, 20));
        return hash;
    }

    /// <summary>
    /// From the club's game types, the hall, then the lobby of that tournament.
    /// </summary>
    private static void OpenLobby(long id, bool fromHall = false)
    {
        if (!fromHall)
        {
            Game.Do("tap tournamentLobbyButton");
        }
        Assert.True(Game.Shows("/label \"Cup " + id + " "), EngineHost.Screen());
        Game.Do("tap " + Regex.Match(EngineHost.Screen(), @"(\S*tournamentRow\(Clone\)(#\d+)?)/label ""Cup " + id + " ").Groups[1].Value);
        Assert.True(Game.Shows("TournamentLobby/tournamentNameText \"Cup " + id + "\""), EngineHost.Screen());
    }

    private static void Register(long id, bool fromHall = false)
    {
        OpenLobby(id, fromHall);
        Assert.True(Game.Shows("registrationButton/label \"" + Text("Registration") + " 5\""));
        Game.Do("tap registrationButton");
        Game.Do("tap TournamentRegistrationPopup/confirmButton");
        Assert.True(Game.Shows("InfoPopup/messageText \"" + Text("SuccessfullyRegistrationInTournament") + "\""));
        Game.Do("tap InfoPopup/okButton");
    }

    private static Bot RegisteredBot(string phone, long id)
    {
        var bot = new Bot(phone);
        Registered(bot.Player, id);
        return bot;
    }

    private static Player Registered(Player player, long id)
    {
        player.Send("incoming-general", "\"action_id\":2000,\"tournament_id\":" + id + ",\"club_id\":101");
        Assert.Contains("\"success\":true", player.WaitFor(2000));
        return player;
    }

    /// <summary>
    /// The bot enters the tournament's game it is invited to and returns its id.
    /// </summary>
    private static long EnterInvited(Bot bot, float seconds = 20)
    {
        long gameId = long.Parse(Regex.Match(bot.Player.WaitFor(2011, seconds), "\"game_id\":(\\d+)").Groups[1].Value);
        bot.Enter(gameId);
        return gameId;
    }

    /// <summary>
    /// The player gives its tournament game up from the game's menu and sees the tournament's result.
    /// </summary>
    private static void GiveUp()
    {
        // The menu offers to give up once the client has its user data and finds itself in the game.
        Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<BackgammonGameController>()?.LocalPlayerInGame == true, 30));
        Game.Do("tap Canvas/menuButton");
        Game.Do("tap IngameMenu/exitButton");
        Game.Do("tap giveUpConfirmDialogs/confirmButton");
        Assert.True(Game.Shows("tWinPopup/exitButton"));
    }

    private static float Diamonds(string hash)
    {
        using var http = new HttpClient();
        return float.Parse(Regex.Match(Game.Post(http, "service/client/get_info", "{\"user_hash\":\"" + hash + "\"}"), "\"amount\":([\\d.]+)").Groups[1].Value);
    }

    [Fact]
    public void TheHallListsTheTournamentsAndTheLobbyShowsOneInItsTabs()
    {
        AddCup(9101, 600);
        EnterClub("+79005559001");
        OpenLobby(9101);
        Assert.True(Game.Shows("registrationButton/label \"" + Text("Registration") + " 5\""));
        Assert.Contains("tournamentGameTypeText \"" + Text("Backgammon") + "\"", EngineHost.Screen());
        Assert.Contains("info/playersText \"0 / 2\"", EngineHost.Screen());
        Game.Do("tap rewardTab");
        Assert.True(Game.Shows("reward/content/rewardRow(Clone)#2 \"2: 50\""));
        Game.Do("tap panelClub/backButton");
        Assert.True(Game.Shows("TournamentHallContainer/content/tournamentRow(Clone)"));
    }

    [Fact]
    public void RegisteringTakesTheEntryAndUnregisteringRefundsIt()
    {
        AddCup(9201, 600);
        AddCup(9202, 600, entry: 100);
        string hash = EnterClub("+79005559002");
        float before = Diamonds(hash);
        Register(9201);
        Assert.Equal(before - 5, Diamonds(hash));
        Assert.True(Game.Shows("registrationButton/label \"" + Text("Unregistration") + "\""));

        Game.Do("tap registrationButton");
        Game.Do("tap ConfirmDialog/confirmButton");
        Assert.True(Game.Shows("InfoPopup/messageText \"" + Text("SuccessfullyUnregistrationInTournament") + "\""));
        Assert.Equal(before, Diamonds(hash));
        Game.Do("tap InfoPopup/okButton");

        Game.Do("tap panelClub/backButton");
        OpenLobby(9202, true);
        Assert.True(Game.Shows("registrationButton/label \"" + Text("Registration") + " 100\""));
        Game.Do("tap registrationButton");
        Game.Do("tap TournamentRegistrationPopup/confirmButton");
        Assert.True(Game.Shows("InfoPopup/messageText \"\\n" + Text("ResponseCodes.NO_FUNDS") + "\""));
    }

    [Fact]
    public void AtTheStartBothPlayersAreInvitedAndAReminderInAGameAsksTwice()
    {
        // Each tournament is added once the player is where its reminder is to find it, and the
        // registrations are sent at once (the client's own handler for the player), so that each
        // reminder comes seconds after them, however slow the machine.
        EnterClub("+79005559003");
        using var bot = new Bot("+79005559004");
        AddCup(9301, 16, remind: 8);
        Object.FindObjectOfType<TournamentLobbyMessagesHandler>().RegisterInTournament(9301, 101, true);
        Registered(bot.Player, 9301);
        Assert.True(Game.Shows("InfoPopup/headerText \"" + Text("Reminder") + "\"", 20));
        Assert.Contains("Cup 9301", EngineHost.Screen());

        EnterInvited(bot);
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "ShortBackgammonGameScene", 20));
        Assert.True(Game.Shows("Турнир:\\nCup 9301"));
        Assert.True(Game.Shows("tWelcomeWindows"));

        // The other tournament's reminder finds the player in a game.
        Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<BackgammonGameController>()?.LocalPlayerInGame == true, 30));
        AddCup(9302, 20, remind: 15);
        Object.FindObjectOfType<TournamentLobbyMessagesHandler>().RegisterInTournament(9302, 101, true);
        Assert.True(Game.Shows(Text("ConfirmParticipationInTheTournament"), 20));
        Game.Do("tap tConfirmDialogs/leftButton");
        Assert.True(Game.Shows(Text("IfContinueCurrentGame")));
    }

    [Fact]
    public void TheLoserBuysBackInAndThePlayerWithoutOpponentAdvancesByDraw()
    {
        string hash = EnterClub("+79005559005");
        AddCup(9401, 10, rebuy: true, breakTime: 12);
        Register(9401);
        using var winner = RegisteredBot("+79005559006", 9401);
        using var drawn = RegisteredBot("+79005559007", 9401);
        EnterInvited(winner);
        Assert.Contains("\"stageId\":2", drawn.Player.WaitFor(2014, 20));

        // The player gives its game up and sees the tournament's result.
        Assert.True(EngineHost.RunUntil(() => winner.Last?.rngGenIndex > 0, 30));
        GiveUp();
        Game.Do("tap tWinPopup/exitButton");

        float before = Diamonds(hash);
        Assert.True(Game.Shows("MainBottomMenuScreen/clubsButton"));
        Game.Do("tap clubsButton");
        Assert.True(Game.Shows("clubItem(Clone)"));
        Game.Do("tap enterClubButton");
        Assert.True(Game.Shows("tournamentLobbyButton"));
        OpenLobby(9401);
        Assert.True(Game.Shows("registrationButton/label \"" + Text("Rebuy") + " 5\""));
        Game.Do("tap registrationButton");
        Game.Do("tap TournamentRegistrationPopup/confirmButton");
        Assert.True(Game.Shows(Text("YouHaveSuccessfullyRegisteredInTheTournament")));
        Assert.Equal(before - 5, Diamonds(hash));
        Game.Do("tap InfoPopup/okButton");

        // Three players go on: the player is left without an opponent.
        Assert.True(Game.Shows(Text("AsAResultOfTheDraw,YouAutomaticallyAdvanceToTheNextTour"), 20));
    }

    /// <summary>
    /// The player and a bot play the tournament's one game, which the bot gives up.
    /// </summary>
    private static void WinAgainstBot(string phone, string botPhone, long id)
    {
        EnterClub(phone);
        AddCup(id, 8);
        Register(id);
        using var bot = RegisteredBot(botPhone, id);
        EnterInvited(bot);
        Assert.True(Game.Shows("NewBoardInfo/gameIdText", 30));
        bot.Send(1016, "");
        Assert.True(Game.Shows("tPrizePopup/prizeText \"100\""));
    }

    [Fact]
    public void APrizeThatArrivesDuringAGameIsShownOnceAtTheNextLogin()
    {
        // The player loses the first tour and stays at its board while the bots play the final.
        string hash = EnterClub("+79005559008");
        AddCup(9501, 8, breakTime: 1, prizes: "[100,50,20]");
        Register(9501);
        using var first = RegisteredBot("+79005559009", 9501);
        using var second = RegisteredBot("+79005559016", 9501);
        EnterInvited(first);
        Assert.True(EngineHost.RunUntil(() => first.Last?.rngGenIndex > 0, 30));
        GiveUp();
        EnterInvited(first);
        EnterInvited(second);
        Assert.True(EngineHost.RunUntil(() => first.Last?.rngGenIndex > 0 && first.Last.status == 0, 30));
        first.Send(1016, "");
        Assert.True(EngineHost.RunUntil(() => GameUtil.GetWinMessageData() != "", 10));

        string folder = Application.persistentDataPath;
        Game.Start(folder);
        Assert.True(Game.Shows("TournamentPrizePopupController/prizeText \"20\""));
        Assert.Contains("TournamentPrizePopupController/placeText \"3\"", EngineHost.Screen());
        Game.Start(folder);
        Assert.True(Game.Shows("MainBottomMenuScreen/clubsButton"));
        Assert.DoesNotContain("TournamentPrizePopupController/prizeText", EngineHost.Screen());
    }

    [Fact]
    public void AStartShortOfPlayersIsDelayedThenCancelled()
    {
        string hash = EnterClub("+79005559010");
        AddCup(9601, 8, minPlayers: 3, delay: 4);
        Register(9601);
        float registered = Diamonds(hash);
        Assert.True(Game.Shows(Text("StartTimeIsDelayed"), 15));
        Game.Do("tap InfoPopup/okButton");
        Assert.True(Game.Shows(Text("сanceled.NotEnoughParticipants"), 10));
        Assert.Equal(registered + 5, Diamonds(hash));
    }

    [Fact]
    public void ARunningMatchIsWatchedFromTheStructureTab()
    {
        // Players that enter the game and then wait: it keeps running.
        AddCup(9701, 4);
        using var first = Registered(new Player("+79005559011"), 9701);
        using var second = Registered(new Player("+79005559012"), 9701);
        long gameId = long.Parse(Regex.Match(first.WaitFor(2011, 20), "\"game_id\":(\\d+)").Groups[1].Value);
        second.WaitFor(2011, 20);
        foreach (var player in new[] { first, second })
        {
            player.Send("incoming-sb", "\"action_id\":1003,\"game_id\":" + gameId + ",\"content\":\"" + RngController.GenSalt(32) + "\"");
        }
        EnterClub("+79005559013");
        OpenLobby(9701);
        Game.Do("tap structureTab");
        Assert.True(Game.Shows("tourRow(Clone)"));
        Game.Do("tap tourRow(Clone)");
        Assert.True(Game.Shows("tour/content/matchRow(Clone)/label"));
        Game.Do("tap matchRow(Clone)");
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "ShortBackgammonGameScene", 20));
        Assert.Equal(gameId.ToString(), PlayerPrefs.GetString("lastShortBackgammonSpectatorGameId"));
    }

    [Fact]
    public void TheHistoryListsTheTournamentsPlayedAndTheGamesOfOne()
    {
        // The prize popup's OK at the ended board goes back to the menu.
        WinAgainstBot("+79005559014", "+79005559015", 9801);
        Game.Do("tap tPrizePopup/okButton");
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "menu", 10));
        Assert.True(Game.Shows("tournamentHistoryButton"));
        Game.Do("tap tournamentHistoryButton");
        Assert.True(Game.Shows("tournamentHistoryItem(Clone)/placeText \"1\""));
        Assert.Contains("tournamentHistoryItem(Clone)/tournamentName \"Cup 9801\"", EngineHost.Screen());
        Game.Do("tap tournamentHistoryItem(Clone)");
        Assert.True(Game.Shows("TournamentHistoryGames/content/tournamentGame(Clone)"));
    }
}

/// <summary>
/// The rules the tournament jobs rest on: the lobby's button by the tournament's state, the
/// reminder's texts by its invite number, the order of the tours and the start times in local time.
/// </summary>
public class TournamentRulesTests
{
    private static string Text(string key)
    {
        return LocalizationManager.LangDictionary[key];
    }

    private static TournamentLobbyMessagesHandler Handler => Object.FindObjectOfType<TournamentLobbyMessagesHandler>();

    // The lobby of a tournament the server does not know, shown the given state.
    private static string Button(string tournament)
    {
        Handler.TournamentPingRecieved("{\"success\":true,\"content\":{\"tournamentId\":999999,\"tournamentName\":\"X\"," + tournament + "}}");
        EngineHost.Frame();
        return Regex.Match(EngineHost.Screen(), "registrationButton/label \"([^\"]*)\"").Groups[1].Value;
    }

    [Fact]
    public void TheLobbyButtonRegistersUnregistersRebuysOrHides()
    {
        TournamentTests.EnterClub("+79005559020");
        var lobby = Object.FindObjectOfType<TournamentLobbyController>(true);
        lobby.tournamentId = 999999;
        Object.FindObjectOfType<ClubController>().ShowInClubScreen("TournamentLobby");
        EngineHost.Frame();
        long me = UserDataManager.Instance.id;

        Assert.Equal(Text("Registration") + " 5", Button("\"status\":0,\"enterAmount\":5"));
        Assert.Contains("diamondButtonReg/label", EngineHost.Screen());
        Assert.Equal(Text("Registration"), Button("\"status\":0,\"enterAmount\":0"));
        Assert.DoesNotContain("diamondButtonReg/label", EngineHost.Screen());
        Assert.Equal(Text("Unregistration"), Button("\"status\":0,\"enterAmount\":5,\"PlayerInTournament\":true"));
        // The tours come in any order; the last by number is the current one. The balance is
        // rounded: 100 less 31.
        string tours = "\"stages\":[{\"stageId\":2,\"PlayerInStage\":false},{\"stageId\":1,\"PlayerInStage\":true}],\"participants\":[{\"user_id\":" + me + ",\"balance\":30.7}],\"maxReBuyCost\":100";
        Assert.Equal(Text("Rebuy") + " 69", Button("\"status\":1,\"reBuy\":true," + tours));
        Assert.Equal(Text("Rebuy") + " 100", Button("\"status\":3,\"reBuy\":true," + tours.Replace(",\"participants\":[{\"user_id\":" + me + ",\"balance\":30.7}]", "")));
        Assert.Equal("", Button("\"status\":1,\"reBuy\":false," + tours));
        Assert.Equal("", Button("\"status\":1,\"reBuy\":true," + tours.Replace("\"stageId\":2", "\"stageId\":0")));
        Assert.Equal("", Button("\"status\":2,\"reBuy\":true," + tours));

        // A registration's failure that comes once the lobby is left (it holds no tournament then).
        Game.Do("tap panelClub/backButton");
        Handler.RegistrationInTournamentMessageRecieved("{\"success\":false,\"code\":1047}");
        Assert.True(Game.Shows("InfoPopup/messageText \"\\n" + Text("ResponseCodes.NO_FUNDS") + "\""));
    }

    private static string Reminder(int inviteNumber, TimeSpan before)
    {
        long start = DateTimeOffset.Now.Add(before).ToUnixTimeMilliseconds() - CurrentMillis.TimeDifferencesWithServer;
        Handler.TournamentReminderRecieved("{\"content\":{\"game_type\":3,\"tournament_id\":1,\"tournamentName\":\"Cup\",\"ts_start\":" + start + ",\"stageStartTime\":" + (start + 60000) + ",\"inviteNumber\":" + inviteNumber + ",\"stage\":2}}");
        EngineHost.Frame();
        string message = Regex.Match(EngineHost.Screen(), "InfoPopup/messageText \"([^\"]*)\"").Groups[1].Value;
        Object.FindObjectOfType<InfoPopup>()?.Hide();
        return message;
    }

    [Fact]
    public void TheReminderTellsTheTimeLeftOrHandsOnTheLastOne()
    {
        Game.Start();
        Assert.True(Game.Shows("LoginScreen"));
        string willStart = Text("Tournament") + ": Cup\\n" + Text("WillStartIn") + " ";
        Assert.Equal(willStart + "1" + Text("HoursShort") + "5" + Text("MinutesShort"), Reminder(2, new TimeSpan(1, 5, 10)));
        Assert.Equal(willStart + "26" + Text("HoursShort") + "0" + Text("MinutesShort"), Reminder(3, new TimeSpan(26, 0, 10)));
        // Outside a game the first invite is a reminder too; a minute rounds up past 30 s.
        Assert.Equal(willStart + "5" + Text("MinutesShort"), Reminder(1, new TimeSpan(0, 4, 40)));
        Assert.Equal("", Reminder(1, TimeSpan.FromSeconds(-5)));
        // The last reminder opens no popup: it goes to the waiting popup, with the tour's start.
        long handed = 0;
        Handler.tournamentLastReminder += (start, name) => handed = start;
        Assert.Equal("", Reminder(0, TimeSpan.FromMinutes(2)));
        long stageStart = DateTimeOffset.Now.AddMinutes(3).ToUnixTimeMilliseconds() - CurrentMillis.TimeDifferencesWithServer;
        Assert.InRange(handed, stageStart - 2000, stageStart + 2000);
    }

    [Fact]
    public void ToursAreOrderedByTheirNumber()
    {
        var stages = new System.Collections.Generic.List<TournamentStage> { new TournamentStage { stageId = 3 }, new TournamentStage { stageId = 1 }, new TournamentStage { stageId = 2 } };
        stages.Sort(new TournamentStageComparer());
        Assert.Equal(new long[] { 1, 2, 3 }, stages.ConvertAll(s => s.stageId));
    }

    [Fact]
    public void UnixTimeIsConvertedToLocalTime()
    {
        DateTime time = TournamentUtilit.ConvertUnixTime(86400000);
        Assert.Equal(DateTimeKind.Local, time.Kind);
        Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc).ToLocalTime(), time);
    }
}
