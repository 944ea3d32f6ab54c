/*
 * Drives the game through text commands (tap, type, slide, choose, pick) and checks the dumped
 * screen text for each of the main menu's secondary screens. Each test signs up its own phone
 * number so that users share no state. Most tests enter through StartAs, which stores the user
 * hash and waits for the bottom menu. The history tests first create finished games through bots,
 * or put a local HTTP listener in front of the server by pointing NetworkHelper at it and
 * restoring the scene configuration afterwards. Mails the server sends are read back from the log,
 * and their confirmation links are fetched over HTTP.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The main menu's other screens, run through the menu scene as the start declares it: news,
/// profile, options, the store, the privacy policy, and the club's game history.
/// </summary>
public class MenuScreensTests
{
    /// <summary>
    /// Reads the current language's text, so expected strings follow the language in force; a wrong
    /// key fails the test here rather than matching empty text.
    /// </summary>
    private static string Text(string key)
    {
        return LocalizationManager.LangDictionary[key];
    }

    /// <summary>
    /// A new user's game with the menu shown, as the user of that hash.
    /// </summary>
    private static void StartAs(string hash, string folder = null)
    {
        // The hash is written to PlayerPrefs under user_hash through the prepare callback, so the
        // game comes up signed in as that user; passing the same folder to two starts lets them
        // share saved settings.
        Game.Start(folder, prepare: data => PlayerPrefs.SetString("user_hash", hash));
        // The screen dump is the failure message, so a start that lands elsewhere shows what was
        // on screen.
        Assert.True(Game.Shows("MainBottomMenuScreen/profileButton"), EngineHost.Screen());
    }

    [Fact]
    public void NewsShowsFiveThenTheNextPageAndASingleNewsWithItsPicture()
    {
        StartAs(Game.SignUp("+79005557001"));
        Game.Do("tap newsButton");
        // The fifth item is awaited first so the whole first page is there before the single
        // snapshot below is checked.
        Assert.True(Game.Shows("newsItem(Clone)#5/header \"Board design\""), EngineHost.Screen());
        string screen = EngineHost.Screen();
        Assert.Contains("newsItem(Clone)#1/header \"Spring tournament\"", screen);
        // A page holds five news; the sixth only comes with the next page.
        Assert.DoesNotContain("newsItem(Clone)#6", screen);
        Assert.True(Game.Shows("newsItem(Clone)#1/avatarLoader/avatarImage [picture 1x1]"));

        // Scrolled to the end, the next page follows the last news shown.
        Game.Do("slide newsList/scroller 1");
        // Sliding the scroller to 1 moves it to its end, which loads the next page; that page ends
        // at item 7, so it holds two news.
        Assert.True(Game.Shows("newsItem(Clone)#7/header \"Welcome\""), EngineHost.Screen());
        Assert.DoesNotContain("newsItem(Clone)#8", EngineHost.Screen());

        // The second item opens its full view, and back returns to the list with its items still
        // shown.
        Game.Do("tap newsItem(Clone)#2");
        Assert.True(Game.Shows("singleNews/subject \"HighLow is open\""), EngineHost.Screen());
        Assert.True(Game.Shows("singleNews/picture/avatarImage [picture 1x1]"));
        Game.Do("tap singleNews/backButton");
        Assert.True(Game.Shows("newsItem(Clone)#5/header"));
    }

    [Fact]
    public void AnAvatarShowsTheLastPathLoadedAfterAnEmptyOneOrAnOvertakenDownload()
    {
        StartAs(Game.SignUp("+79005557241"));
        Game.Do("tap newsButton");
        Assert.True(Game.Shows("newsItem(Clone)#2/avatarLoader/avatarImage [picture 1x1]"));
        Game.Do("tap newsItem(Clone)#2");
        Assert.True(Game.Shows("singleNews/picture/avatarImage [picture 1x1]"));
        // The loader is taken from the SingleNews component so that LoadAvatar can be called with
        // paths the screen itself never sends.
        var avatar = UnityEngine.Object.FindObjectOfType<SingleNews>().avatarLoader;
        // An empty path shows the default avatar and starts no download.
        avatar.LoadAvatar("");
        Assert.True(Game.Shows("singleNews/picture/avatarImage [defaultAvatar]"));
        avatar.LoadAvatar("news.png");
        Assert.True(Game.Shows("singleNews/picture/avatarImage [picture 1x1]", 2));

        // The download of a missing picture, overtaken by a cached one, changes nothing when it fails.
        avatar.LoadAvatar("missing.png");
        avatar.LoadAvatar("news.png");
        // Running the engine gives the failing download time to finish, and the picture from the
        // later call must still be shown after it.
        EngineHost.Run(2);
        Assert.Contains("singleNews/picture/avatarImage [picture 1x1]", EngineHost.Screen());
    }

    [Fact]
    public void TheProfileRenamesChangesTheAvatarConfirmsTheEmailAndSignsOut()
    {
        // The hash is kept so that the second StartAs comes back as the same user and sees what
        // the server stored.
        string hash = Game.SignUp("+79005557011");
        StartAs(hash);
        Game.Do("tap profileButton");
        // The version line joins two localized labels around version 1.0 and build 1.
        Assert.True(Game.Shows("ProfileScreen/versionText \"" + Text("Profile.Version") + "1.0" + Text("Profile.Build") + "1\""));
        string screen = EngineHost.Screen();
        Assert.Contains("numberText \"+79005557011\"", screen);
        // Before confirmation, the e-mail field shows the prompt text instead of an address.
        Assert.Contains("emailText \"" + Text("Profile.ConfirmEmail") + "\"", screen);
        // This user sees its phone number and no full-registration button, unlike the user in
        // AnIncompletelyRegisteredUserIsOfferedTheFullRegistration.
        Assert.DoesNotContain("fullRegistraionButton", screen);

        // An empty name goes back to the current one; a new one is kept by the server.
        Game.Do("type name/_inputField");
        // Typing nothing leaves the input showing the current name, which begins with Player.
        Assert.True(Game.Shows("name/inputText \"Player"));
        Game.Do("tap name/_changeButton");
        Game.Do("type name/_inputField Anna");
        Assert.True(Game.Shows("userInfo/nameText \"Anna\""));

        Game.Do("tap editAvatarButton");
        // The picked file stands in for the device's picker; WaitForLog matches a regex, so the
        // path is escaped before the upload's success is awaited.
        Game.Do("pick " + Path.Combine(AppContext.BaseDirectory, "photos", "news.png"));
        Assert.NotNull(Game.WaitForLog(Regex.Escape("/upload_avatar") + ".*success=True", 10));

        Game.Do("tap emailButton");
        Game.Do("type EmailConfirmationPopup/emailInput anna@example.org");
        Game.Do("tap EmailConfirmationPopup/sendButton");
        // The server logs its confirmation mail; the link is the last space-separated token, and
        // fetching it confirms the address.
        string link = Game.WaitForLog("E-mail to anna@example.org: confirm at ", 10);
        using (var http = new HttpClient())
        {
            Assert.True(http.GetAsync(link.Substring(link.LastIndexOf(' ') + 1)).Result.IsSuccessStatusCode);
        }

        // A fresh start as the same user proves that the name, e-mail and avatar come back from
        // the server.
        StartAs(hash);
        Game.Do("tap profileButton");
        Assert.True(Game.Shows("userInfo/nameText \"Anna\""));
        Assert.True(Game.Shows("emailText \"anna@example.org\""), EngineHost.Screen());
        Assert.True(Game.Shows("userInfo/avatar/avatarImage [picture 1x1]"));

        Game.Do("tap exitButton");
        Assert.True(Game.Shows("ConfirmDialog/messageText \"" + Text("Profile.SignOutText") + "\""));
        Game.Do("tap ConfirmDialog/confirmButton");
        Assert.True(Game.Shows("LoginScreen/"), EngineHost.Screen());
        // Signing out clears the stored hash.
        Assert.Equal("", PlayerPrefs.GetString("user_hash", ""));
    }

    [Fact]
    public void AnIncompletelyRegisteredUserIsOfferedTheFullRegistration()
    {
        // The user signed up with this number gets a profile that shows no phone number and offers
        // full registration.
        StartAs(Game.SignUp("+79000000008"));
        Game.Do("tap profileButton");
        Assert.True(Game.Shows("fullRegistraionButton"));
        Assert.DoesNotContain("numberText", EngineHost.Screen());
        Game.Do("tap fullRegistraionButton");
        Assert.True(Game.Shows("LoginScreen/"));
        // The sign-in there completes this user's registration, with the phone typed.
        Game.Do("type numberInputField 9005557009");
        Game.Do("tap sendSmsButton");
        Assert.True(Game.Shows("acceptCodeButton"));
        // SmsCode gives the code sent to that number.
        Game.Do("type smsInput/codeInputField " + Game.SmsCode("+79005557009"));
        Game.Do("tap acceptCodeButton");
        Assert.True(Game.Shows("MainBottomMenuScreen/profileButton"));
        Game.Do("tap profileButton");
        Assert.True(Game.Shows("numberText \"+79005557009\""), EngineHost.Screen());
        Assert.DoesNotContain("fullRegistraionButton", EngineHost.Screen());
    }

    [Fact]
    public void OptionsAreKeptAndTheLanguageChangesTheMenusTexts()
    {
        string hash = Game.SignUp("+79005557021");
        // A fresh folder keeps other tests' saved settings out, and both starts use it so the
        // second one reads what the first saved.
        string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        StartAs(hash, folder);
        Game.Do("tap profileButton");
        Game.Do("tap optionsButton");
        // [x] marks a checked toggle and [ ] an unchecked one.
        Assert.True(Game.Shows("OptionsScreen/soundsToggle [x]"));
        Game.Do("tap OptionsScreen/soundsToggle");
        Game.Do("tap OptionsScreen/mandatoryMoveToggle");
        // Option 0 is Russian, and the bottom menu's label changes at once, without a restart.
        Game.Do("choose languageDropdown 0");
        Assert.True(Game.Shows("newsButton/label \"Новости\""));
        Assert.Contains("languageDropdown [dropdown \"Русский\"]", EngineHost.Screen());

        StartAs(hash, folder);
        // The language chosen survives the restart, as do both toggles checked below.
        Assert.Equal(Languages.Russian, LocalizationManager.GetLanguage());
        Game.Do("tap profileButton");
        Game.Do("tap optionsButton");
        Assert.True(Game.Shows("OptionsScreen/soundsToggle [ ]"));
        Assert.Contains("OptionsScreen/mandatoryMoveToggle [x]", EngineHost.Screen());
        // Option 1 switches the menu back to English.
        Game.Do("choose languageDropdown 1");
        Assert.True(Game.Shows("newsButton/label \"News\""));
    }

    [Fact]
    public void TheTopPanelOpensTheStoresTabsAndTheStoreItsInfoPanels()
    {
        StartAs(Game.SignUp("+79005557031"));
        // The diamond button opens the store on the crystal tab alone.
        Game.Do("tap diamondButton");
        Assert.True(Game.Shows("Store/Tabs/crystalTab/label"));
        Assert.DoesNotContain("goldTab", EngineHost.Screen());
        Game.Do("tap goldButton");
        Assert.True(Game.Shows("Store/Tabs/goldTab/label"));
        // The gold tab shows the time bank info panel first.
        Assert.Contains("infoTimeBank/label \"time bank info\"", EngineHost.Screen());
        // Only one info panel is shown at a time: RNDStore swaps the time bank panel for random
        // input, and timeBankStore swaps it back.
        Game.Do("tap RNDStore");
        Assert.True(Game.Shows("infoRnd/label \"random input info\""));
        Assert.DoesNotContain("infoTimeBank", EngineHost.Screen());
        Game.Do("tap timeBankStore");
        Assert.True(Game.Shows("infoTimeBank/label"));
    }

    [Fact]
    public void ThePrivacyPolicyButtonOpensTheDocumentOfTheLanguage()
    {
        // Only the button is built, in an empty scene rather than a full game, and the log is
        // captured because OpenURL calls are written to it.
        EngineHost.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        var log = new StringWriter();
        EngineHost.LogWriter = log;
        var button = new GameObject("privacyPolicyButton").AddComponent<Button>();
        button.gameObject.AddComponent<PrivacyPolicyButton>();
        EngineHost.Frame();
        LocalizationManager.SetupLanguage(Languages.Russian);
        button.onClick.Invoke();
        LocalizationManager.SetupLanguage(Languages.English);
        button.onClick.Invoke();
        // The document is chosen at click time from the current language, so the two clicks open
        // one document per language, in click order.
        Assert.Equal(new[] { "Log: OpenURL: https://policy-host.example/PrivacyPolicy.pdf", "Log: OpenURL: https://policy-host.example/PrivacyPolicyEng.pdf" },
            log.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()).Where(l => l.Contains("OpenURL")));
    }

    [Fact]
    public void ALanguagesDictionaryHasEveryKeyOfTheOtherAndTheChoiceIsKept()
    {
        // A temporary persistent path keeps this test's saved language choice out of other tests.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        LocalizationManager.SetupLanguage(Languages.Russian);
        // The Russian dictionary is copied before the switch so both key sets can be compared.
        var russian = new Dictionary<string, string>(LocalizationManager.LangDictionary);
        LocalizationManager.SetupLanguage(Languages.English);
        // Both key lists are sorted so order is ignored; a key missing from either language fails
        // here.
        Assert.Equal(russian.Keys.OrderBy(k => k), LocalizationManager.LangDictionary.Keys.OrderBy(k => k));
        Assert.Equal("Новости", russian["Menu.News"]);
        Assert.Equal("News", Text("Menu.News"));
        // SetupLanguage also records the choice that GetLanguage reads back.
        Assert.Equal(Languages.English, LocalizationManager.GetLanguage());
    }

    /// <summary>
    /// The club's game history of the user of that hash, in club 101.
    /// </summary>
    private static void OpenHistory(string hash)
    {
        ClubsTests.OpenClubs(hash, 101);
        Assert.True(Game.Shows("clubItem(Clone)"));
        // Enters the first listed club and opens its game history.
        Game.Do("tap enterClubButton");
        Game.Do("tap historyButton");
    }

    [Fact]
    public void ABackgammonGameInTheHistoryListsItsMovesAndMailsItsLog()
    {
        using (var bot = new Bot("+79005557041", "incoming-lb"))
        {
            LongBackgammonTests.GiveUp(bot, "+79005557042");
        }
        // After the game, the stored hash belongs to the user who played and lost it.
        string hash = PlayerPrefs.GetString("user_hash");
        using (var http = new HttpClient())
        {
            // The e-mail is confirmed through the API instead of the profile so that the game's
            // log can be mailed later.
            Game.Post(http, "service/client/confirm_email", "{\"user_hash\":\"" + hash + "\",\"email\":\"bob@example.org\"}");
            string link = Game.WaitForLog("E-mail to bob@example.org: confirm at ", 10);
            Assert.True(http.GetAsync(link.Substring(link.LastIndexOf(' ') + 1)).Result.IsSuccessStatusCode);
        }
        OpenHistory(hash);
        // The lost game shows a rate of -20 and the localized Loses text.
        Assert.True(Game.Shows("historyGame(Clone)/rateText \"-20\""), EngineHost.Screen());
        Assert.Contains("historyGame(Clone)/resultText \"" + Text("Loses") + "\"", EngineHost.Screen());

        Game.Do("tap historyGame(Clone)");
        Assert.True(Game.Shows("movesList/scroller/move(Clone)"), EngineHost.Screen());
        // A move's result is two dice values; the first move(Clone) may carry #1 in the dump,
        // hence the optional suffix.
        Assert.Matches("move\\(Clone\\)(#1)?/TextResult \"[1-6]:[1-6]\"", EngineHost.Screen());
        Game.Do("tap sendLogButton");
        Assert.True(Game.Shows("InfoPopup/messageText \"" + Text("Different.LogSent") + "\""));
        // After the popup, the mail itself is awaited in the log.
        Assert.NotNull(Game.WaitForLog("E-mail to bob@example.org: log of game", 10));
        Game.Do("tap movesList/backButton");
        Assert.True(Game.Shows("historyGame(Clone)"));
    }

    [Fact]
    public void AHighLowGameInTheHistoryListsItsRoundsWithBothPlayersStrings()
    {
        string hash;
        using (var creator = new Bot("+79005557051", "incoming"))
        using (var joiner = new Bot("+79005557052", "incoming"))
        {
            // The creator asks to create a game on its incoming queue; the reply's content holds
            // the new game's id.
            creator.Player.Send("incoming", "\"action_id\":2,\"bank\":100,\"movesCount\":1,\"currencyCode\":2");
            long gameId = long.Parse(Regex.Match(creator.Player.WaitFor(2), "\"content\":(\\d+)").Groups[1].Value);
            creator.Enter(gameId);
            joiner.Join(gameId);
            creator.Send(1012, "");
            // The test goes on only once the creator's last HighLow state has status 1, within 40.
            Assert.True(EngineHost.RunUntil(() => creator.LastHighLow?.status == 1, 40));
            // The hash is read inside the using block, while the bots still exist.
            hash = creator.Player.Hash;
        }
        OpenHistory(hash);
        Assert.True(Game.Shows("historyGame(Clone)/userIdText"), EngineHost.Screen());
        Game.Do("tap historyGame(Clone)");
        Assert.True(Game.Shows("transactionList/scroller/round(Clone)/RngJoinString2"), EngineHost.Screen());
        string screen = EngineHost.Screen();
        // The first string's label is the localized Your2 text.
        Assert.Contains("transactionList/string1 \"" + Text("Your2") + "\"", screen);
        Assert.Matches("round\\(Clone\\)/RngInitString1 \"[^\"]+\"", screen);
        Assert.Matches("round\\(Clone\\)/TextResult2 \"[1-6]:[1-6]\"", screen);
    }

    /// <summary>
    /// A server in front of the game server stand-in that answers the history's three lists (and
    /// the log's mail) itself, with games of both currencies and types at set times.
    /// </summary>
    private static System.Net.HttpListener HistoryServer(long userId)
    {
        // Times are in Unix milliseconds, and each game ends a set time ago so the expected order
        // is fixed: 14 at half an hour, 12 at one hour, 13 at two, 11 at three, 15 at four.
        long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), hour = 3600000;
        // Builds one row of the two get_game_history lists; the bool is lowercased for JSON and
        // ts_end is sent as a string.
        string Row(int type, long id, int opponent, float amount, bool winner, long ago, string score = "") =>
            "{\"game_type\":" + type + ",\"game_id\":" + id + ",\"user_id\":" + opponent + ",\"amount_user\":" + amount + ",\"winner\":" + winner.ToString().ToLower()
            + ",\"ts_end\":\"" + (now - ago) + "\",\"match_score\":\"" + score + "\",\"email_confirmed\":true}";
        // Keys are paths after /api/. In the ralvevex rows the test user is the joiner of game 14
        // (against 99, -5) and the starter of game 15 (against 98, 0).
        var answers = new Dictionary<string, string>
        {
            ["service/client/get_game_history"] = "[" + Row(2, 11, 7, -20, false, 3 * hour) + "," + Row(3, 12, 8, 15, true, hour, "1:0;3:1") + "]",
            ["service/gold/get_game_history"] = "[" + Row(2, 13, 9, 10, true, 2 * hour) + "]",
            ["service/ralvevex/get_games_list"] = "[{\"id\":14,\"ini_user_id\":99,\"join_user_id\":" + userId + ",\"amount_ini_user\":5,\"amount_join_user\":-5,\"currency\":1,\"ts_end\":\"" + (now - hour / 2)
                + "\"},{\"id\":15,\"ini_user_id\":" + userId + ",\"join_user_id\":98,\"amount_ini_user\":0,\"amount_join_user\":0,\"currency\":2,\"ts_end\":\"" + (now - 4 * hour) + "\"}]",
            ["service/rng/get_moves_list"] = "[]",
        };
        var listener = new System.Net.HttpListener();
        // A random port in 20000 to 39999 makes clashes between runs unlikely.
        int port = new System.Random().Next(20000, 40000);
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        // Every client API call now goes through this listener until Scenes.Configure resets the
        // host.
        NetworkHelper.host = "http://127.0.0.1:" + port + "/api/";
        new System.Threading.Thread(() =>
        {
            using var http = new HttpClient();
            while (true)
            {
                System.Net.HttpListenerContext context;
                try
                {
                    // GetContext throws once the listener is stopped, which ends the thread.
                    context = listener.GetContext();
                }
                catch (System.Net.HttpListenerException)
                {
                    return;
                }
                // Paths are cut after /api/, to match the host set above.
                string path = context.Request.Url.AbsolutePath.Substring("/api/".Length);
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                // Known paths get a success envelope around their canned content, the log mail
                // always fails with code 1018, and every other request is passed on through
                // Game.Post, with its reply returned.
                string reply = answers.TryGetValue(path, out var content) ? "{\"success\":true,\"code\":1,\"content\":" + content + "}"
                    : path.EndsWith("send_game_data_to_email") ? "{\"success\":false,\"code\":1018}" : Game.Post(http, path, body);
                var bytes = System.Text.Encoding.UTF8.GetBytes(reply);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    private static string[] Rows(string field)
    {
        // Collects one field's text from every history row in screen order; the first row has no
        // #n suffix and later rows do.
        return Regex.Matches(EngineHost.Screen(), "historyGame\\(Clone\\)(?:#\\d+)?/" + field + " \"([^\"]*)\"").Select(m => m.Groups[1].Value).ToArray();
    }

    [Fact]
    public void TheHistoryMergesTheThreeListsNewestFirstByTabAndGameType()
    {
        string hash = Game.SignUp("+79005557061");
        ClubsTests.OpenClubs(hash, 101);
        Assert.True(Game.Shows("clubItem(Clone)"));
        Game.Do("tap enterClubButton");
        // The listener goes up only after the club is entered, so just the history's requests
        // reach it.
        using var listener = HistoryServer(UserDataManager.Instance.id);
        try
        {
            Game.Do("tap historyButton");
            Assert.True(Game.Shows("historyGame(Clone)#2/userIdText"), EngineHost.Screen());
            // The first tab lists gold games and currency 2 ralvevex games, newest first: 13 (two
            // hours ago, +10), then 15 (four hours ago, +0).
            Assert.Equal(new[] { "ID: 9", "ID: 98" }, Rows("userIdText"));
            Assert.Equal(new[] { "+10", "+0" }, Rows("rateText"));

            Game.Do("tap gamesHistory/tabs/diamondsTab");
            Assert.True(Game.Shows("historyGame(Clone)#3/userIdText"));
            // The diamonds tab merges the client history with currency 1 ralvevex games, newest
            // first: 14, 12, 11.
            Assert.Equal(new[] { "ID: 99", "ID: 8", "ID: 7" }, Rows("userIdText"));
            Assert.Equal(new[] { "-5", "+15", "-20" }, Rows("rateText"));
            // Only game 12 has a match score, and it shows the last entry, 3:1, of 1:0;3:1.
            Assert.Equal("3:1", Rows("matchScoreText").Single());

            // The dropdown is chosen by option text and then by index; each filter leaves one row,
            // and it is awaited because the list reloads.
            Game.Do("choose gameTypeDropdown Ралвевекс");
            Assert.True(EngineHost.RunUntil(() => Rows("userIdText").SequenceEqual(new[] { "ID: 99" }), 10), EngineHost.Screen());
            Game.Do("choose gameTypeDropdown 3");
            Assert.True(EngineHost.RunUntil(() => Rows("userIdText").SequenceEqual(new[] { "ID: 8" }), 10), EngineHost.Screen());

            // A game's log mailed to an e-mail that is not confirmed gets the code's message.
            Game.Do("tap historyGame(Clone)");
            Game.Do("tap sendLogButton");
            // The listener's code 1018 shows the WRONG_EMAIL message.
            Assert.True(Game.Shows("InfoPopup/messageText \"" + ResponseCodesMessages.messages[ResponseCodes.WRONG_EMAIL] + "\""));
        }
        finally
        {
            listener.Stop();
            // Restores the server address for later tests even when an assert failed.
            Scenes.Configure(Game.ServerUrl);
        }
    }
}

