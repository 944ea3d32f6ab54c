using System.Net.Http;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Inside a club: the message board, the sub-clubs and the management screen, run through the menu
/// scene with the game server stand-in's data file (club 103 is a sub-club of 102, with the agent
/// +79000000004; +79000000006 and +79000000007 have the diamonds to create a club).
/// </summary>
public class ClubInsideTests
{
    /// <summary>
    /// Maps a phone to its user hash for the whole run; xUnit runs the tests of one class one after
    /// another, so only one test touches it at a time.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, string> hashes = new System.Collections.Generic.Dictionary<string, string>();

    /// <summary>
    /// Looks the expected text up in the game's loaded localization, so the assertions follow
    /// whatever language the game shows.
    /// </summary>
    private static string Text(string key) => LocalizationManager.LangDictionary[key];

    /// <summary>
    /// The phone's user, signed up once a run (a second sign-up would read the first SMS code).
    /// </summary>
    private static string User(string phone)
    {
        // The first call for a phone signs it up and stores the hash; later calls return the
        // stored hash and send nothing to the server.
        if (!hashes.TryGetValue(phone, out string hash))
        {
            hashes[phone] = hash = Game.SignUp(phone);
        }
        return hash;
    }

    /// <summary>
    /// Opens the clubs screen (joining the clubs first) and enters the club of that name.
    /// </summary>
    private static void Enter(string hash, string name, params long[] join)
    {
        ClubsTests.OpenClubs(hash, join);
        // The name must already be on screen, because the regex below reads the screen once and
        // would give an empty row path if the row were missing.
        Assert.True(Game.Shows("clubNameText \"" + name + "\""), EngineHost.Screen());
        // Captures the path of the row that holds the name, including its #n suffix when several
        // rows exist, e.g. clubItem(Clone)#2, so the tap lands on that club rather than on the
        // first row.
        string row = Regex.Match(EngineHost.Screen(), "(clubItem\\(Clone\\)(#\\d+)?)/clubNameText \"" + name + "\"").Groups[1].Value;
        Game.Do("tap " + row);
        // Enter acts on the selected row, so the row tap has to come first.
        Game.Do("tap enterClubButton");
        Assert.True(Game.Shows("ClubMenu/messagesButton"));
    }

    /// <summary>
    /// Creates a club over HTTP for a phone that has the diamonds, and returns its id.
    /// </summary>
    private static long CreateClub(string hash, string name)
    {
        using var http = new HttpClient();
        // Sends the creator's hash and the name in a hand-built JSON body and returns the content
        // of the reply as the new club's id.
        return JsonUtility.FromJson<IdResponse>(Game.Post(http, "service/clubs/create_club", "{\"user_hash\":\"" + hash + "\",\"name\":\"" + name + "\",\"info\":\"\"}")).content;
    }

    [System.Serializable]
    private class IdResponse : ServerResponse
    {
        /// <summary>
        /// Redeclares content as a long so the id in the create reply is read as a number.
        /// </summary>
        public new long content;
    }

    /// <summary>
    /// Fills the open message form and sends it.
    /// </summary>
    private static void Write(string subject, string text)
    {
        // Both fields are filled before sending; then the confirm dialog and the sent popup must
        // each appear and be dismissed, which leaves the message list on screen for the caller's
        // next check.
        Game.Do("type subjectInputField " + subject);
        Game.Do("type messageInputField " + text);
        Game.Do("tap MessageForm/sendButton");
        Assert.True(Game.Shows("ConfirmDialog/messageText \"" + Text("Different.ShureSaveMessage") + "\""));
        Game.Do("tap confirmButton");
        Assert.True(Game.Shows("InfoPopup/messageText \"" + Text("MessageSent") + "\""));
        Game.Do("tap okButton");
    }

    [Fact]
    public void AnAgentWritesAMessageAMemberReadsItAndItStaysRead()
    {
        // The agent of club 103 opens its board, which is empty at first.
        Enter(User("+79000000004"), "River Club");
        Game.Do("tap messagesButton");
        Assert.True(Game.Shows("MessagesList/textNoHistory"));
        Game.Do("tap createMessageButton");
        // An agent is given no audience toggles; the owner in the next test is.
        Assert.DoesNotContain("allToggles", EngineHost.Screen());
        // Sending with nothing typed reports the missing subject first; only once a subject is
        // present does the missing text get reported.
        Game.Do("tap MessageForm/sendButton");
        Assert.True(Game.Shows("InfoPopup/messageText \"" + Text("Different.EnterMessageSubject") + "\""));
        Game.Do("tap okButton");
        Game.Do("type subjectInputField Meeting");
        Game.Do("tap MessageForm/sendButton");
        Assert.True(Game.Shows("InfoPopup/messageText \"" + Text("Different.EnterMessageText") + "\""));
        Game.Do("tap okButton");
        Write("Meeting", "Friday at eight");
        Assert.True(Game.Shows("messageItem(Clone)/subjectText \"Meeting\""));
        // An agent edits an agent's message; the member below does not.
        Game.Do("tap messageItem(Clone)");
        // The agent who wrote the message is offered the edit button when it is opened.
        Assert.True(Game.Shows("MessageContent/editMessageButton"));

        string member = User("+79005556001");
        // A fresh save folder per run, kept in a variable so the restart further down reopens the
        // same saved state.
        string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests", System.Guid.NewGuid().ToString("N"));
        // The member joins only after the message was written, and still finds it unread.
        ClubsTests.Join(member, 103);
        // The prepare hook stores the member's hash before the game starts, so the second game
        // opens signed in as the member.
        Game.Start(folder, prepare: f => PlayerPrefs.SetString("user_hash", member));
        Assert.True(Game.Shows("MainBottomMenuScreen/clubsButton"));
        Game.Do("tap clubsButton");
        // One unread message shows on the club row as both the new icon and a count of 1, and
        // again on the club's messages button.
        Assert.True(Game.Shows("clubItem(Clone)/unreadBadge/icon \"new\""));
        Assert.Contains("clubItem(Clone)/unreadBadge/count \"1\"", EngineHost.Screen());
        Game.Do("tap enterClubButton");
        Assert.True(Game.Shows("ClubMenu/messagesButton/unreadBadge/count \"1\""));
        Game.Do("tap messagesButton");
        Assert.True(Game.Shows("messageItem(Clone)/unreadMark \"unread\""));
        // A plain member gets no button for writing messages.
        Assert.DoesNotContain("createMessageButton", EngineHost.Screen());
        Game.Do("tap messageItem(Clone)");
        Assert.True(Game.Shows("MessageContent/message \"Friday at eight\""));
        Assert.DoesNotContain("editMessageButton", EngineHost.Screen());
        // Opening the message marks it read at once: the button's badge is already 0 while the
        // message is still open.
        Assert.Contains("ClubMenu/messagesButton/unreadBadge/count \"0\"", EngineHost.Screen());
        Game.Do("tap MessageContent/backButton");
        Assert.True(Game.Shows("messageItem(Clone)/subjectText \"Meeting\""));
        Assert.DoesNotContain("unreadMark", EngineHost.Screen());

        // Restarting on the same folder checks that the read state survives: count 0 and no new
        // icon.
        Game.Start(folder);
        Assert.True(Game.Shows("MainBottomMenuScreen/clubsButton"));
        Game.Do("tap clubsButton");
        Assert.True(Game.Shows("clubItem(Clone)/unreadBadge/count \"0\""));
        Assert.DoesNotContain("unreadBadge/icon", EngineHost.Screen());
    }

    [Fact]
    public void TheOwnerWritesToAgentsOnlyAndTheEditKeepsTheAudience()
    {
        string owner = User("+79000000006");
        // This phone has the diamonds, so the call makes it the creator of a new club.
        long club = CreateClub(owner, "Owners Club");
        Enter(owner, "Owners Club");
        Game.Do("tap messagesButton");
        Game.Do("tap createMessageButton");
        // The creator gets the audience toggles, with all ticked by default.
        Assert.True(Game.Shows("audience/allToggles [x]"));
        Game.Do("tap audience/agentsToggles");
        // Ticking agents clears all, so the message goes to agents only.
        Assert.True(Game.Shows("audience/allToggles [ ]"));
        Write("Agents", "Rates go up");
        Assert.True(Game.Shows("messageItem(Clone)/subjectText \"Agents\""));
        Game.Do("tap messageItem(Clone)");
        Game.Do("tap editMessageButton");
        // The edit form restores the agents audience and relabels the send button as Save.
        Assert.True(Game.Shows("audience/agentsToggles [x]"));
        Assert.Contains("MessageForm/sendButton/Text \"" + Text("Save") + "\"", EngineHost.Screen());
        // Only the text is retyped; the subject stays, and the edit replaces the message, as the
        // list below still holds just two items.
        Game.Do("type messageInputField Rates go down");
        Game.Do("tap MessageForm/sendButton");
        Game.Do("tap confirmButton");
        Assert.True(Game.Shows("InfoPopup/messageText \"" + Text("MessageModified") + "\""));
        Game.Do("tap okButton");
        Game.Do("tap createMessageButton");
        Write("Second", "Unread first");
        // The newest message is listed first and is unread; the edited one, read when it was
        // opened, stays read after the edit.
        Assert.True(Game.Shows("messageItem(Clone)#1/subjectText \"Second\""));
        Assert.Contains("messageItem(Clone)#1/unreadMark", EngineHost.Screen());
        Assert.Contains("messageItem(Clone)#2/subjectText \"Agents\"", EngineHost.Screen());
        Assert.DoesNotContain("messageItem(Clone)#2/unreadMark", EngineHost.Screen());

        using var http = new HttpClient();
        string clubs = Game.Post(http, "service/clubs/get_clubs", "{\"user_hash\":\"" + owner + "\"}");
        // Takes the first club_hash in the owner's club list as this club's hash.
        string hash = Regex.Match(clubs, "\"club_hash\":\"(\\w+)\"").Groups[1].Value;
        string messages = Game.Post(http, "service/client/get_club_messages", "{\"user_hash\":\"" + owner + "\",\"club_hash\":\"" + hash + "\"}");
        // The stored message has the edited text and only_agents still true, so saving the edit
        // kept its audience.
        Assert.Contains("\"message\":\"Rates go down\",\"only_agents\":true", messages);

        // A plain member neither sees a message for agents nor counts it.
        string member = User("+79005556002");
        ClubsTests.Join(member, club);
        string seen = Game.Post(http, "service/client/get_club_messages", "{\"user_hash\":\"" + member + "\",\"club_hash\":\"" + hash + "\"}");
        Assert.Contains("Unread first", seen);
        Assert.DoesNotContain("Rates go down", seen);
        // The member's club entry lists exactly one message id, so the agents-only message is not
        // counted for a plain member either.
        Assert.Matches("\"messages_ids\":\\[\\d+\\]", Game.Post(http, "service/clubs/get_clubs", "{\"user_hash\":\"" + member + "\"}"));
    }

    [Fact]
    public void AClubListsItsSubclubsAndOpensOne()
    {
        string subclubAgent = User("+79000000004");
        Enter(User("+79000000005"), "Night Club");
        Game.Do("tap subclubsButton");
        Assert.True(Game.Shows("subclubItem(Clone)/clubName \"River Club\""));
        string screen = EngineHost.Screen();
        Assert.Contains("subclubItem(Clone)/clubIdText \"ID: 103\"", screen);
        Assert.Contains("subclubItem(Clone)/clubAmountText \"0\"", screen);
        // The count must start with a digit from 1 to 9, so at least one participant is listed.
        Assert.Matches("subclubItem\\(Clone\\)/userCount \"" + Text("Clubs.Participants") + ": [1-9]", screen);
        Game.Do("tap subclubItem(Clone)");
        // Tapping a sub-club opens its detail popup rather than entering it.
        Assert.True(Game.Shows("ClubDetailPopup/clubIdText \"ID: 103\""));

        Enter(subclubAgent, "River Club");
        Game.Do("tap subclubsButton");
        // The sub-club itself has no sub-clubs and shows the empty notice.
        Assert.True(Game.Shows("Subclubs/noSubclubs"));
    }

    [Fact]
    public void OnlyTheCreatorDeletesTheClubAfterTypingItsId()
    {
        string owner = User("+79000000007");
        long club = CreateClub(owner, "Short Club");
        Enter(User("+79000000005"), "Night Club");
        Game.Do("tap manageButton");
        Assert.True(Game.Shows("mainContent/statisticButton"));
        // A member who did not create the club sees statistics but no remove button.
        Assert.DoesNotContain("removeClubButton", EngineHost.Screen());

        Enter(owner, "Short Club");
        Game.Do("tap manageButton");
        Game.Do("tap removeClubButton");
        // Prefixing 1 makes a wrong id, e.g. club 57 becomes 157, so confirming keeps the popup
        // open with its message.
        Game.Do("type clubIdInput 1" + club);
        Game.Do("tap ClubRemoveConfirmationPopup/confirmButton");
        Assert.Contains("ClubRemoveConfirmationPopup/messageText", EngineHost.Screen());
        Game.Do("type clubIdInput " + club);
        Game.Do("tap ClubRemoveConfirmationPopup/confirmButton");
        // After the right id the club is gone and the screen drops back to the clubs list, where
        // the create button returns.
        Assert.True(Game.Shows("ClubBottomButtons/createClubButton"));
        Assert.DoesNotContain("Short Club", EngineHost.Screen());
        Assert.DoesNotContain("panelClub", EngineHost.Screen());
    }

    /// <summary>
    /// Zero until PlayInRiverClub has run; afterwards it holds the game id that the history and
    /// statistics tests look for.
    /// </summary>
    private static long riverGame;
    private static string riverWinner;

    /// <summary>
    /// Once a run: two members of the River Club (103) play a short backgammon game there, which the
    /// joiner gives up; returns the winner's hash.
    /// </summary>
    private static string PlayInRiverClub()
    {
        if (riverGame == 0)
        {
            // Both bots are disposed when the block ends, after the game is over.
            using var winner = new Bot("+79005556003");
            using var loser = new Bot("+79005556004");
            riverWinner = winner.Player.Hash;
            ClubsTests.Join(winner.Player.Hash, 103);
            ClubsTests.Join(loser.Player.Hash, 103);
            // The extra JSON fragment places the game in club 103, so it shows in that club's
            // history and statistics.
            riverGame = winner.Player.CreateBackgammon("incoming-sb", 10, 2, ",\"club_id\":103");
            loser.Join(riverGame);
            winner.Player.Send("incoming-sb", "\"action_id\":1012,\"game_id\":" + riverGame);
            winner.Enter(riverGame);
            // The first 1009 message is awaited before the loser sends 1016; then 1009 messages
            // are read until one mentions GameEnded, so the result is stored before any screen
            // reads it.
            winner.Player.WaitFor(1009);
            loser.Send(1016, "");
            while (!winner.Player.WaitFor(1009).Contains("GameEnded"))
            {
            }
        }
        return riverWinner;
    }

    [Fact]
    public void TheOperationHistoryListsTheClubsGames()
    {
        string hash = PlayInRiverClub();
        Enter(hash, "River Club");
        Game.Do("tap operationHistoryButton");
        // The first operation row must be the win, with the localized Winning header.
        Assert.True(Game.Shows("operationItem(Clone)/winningHistoryItem/headerText \"" + Text("Winning") + "\""), EngineHost.Screen());
        string screen = EngineHost.Screen();
        // The details carry the id of the game played in PlayInRiverClub.
        Assert.Contains("winningHistoryItem/detailsText \"game 3 #" + riverGame + "\"", screen);
        Assert.Matches("winningHistoryItem/amountText \"\\+\\d", screen);
        // A winning operation shows no transfer view.
        Assert.DoesNotContain("transferView", screen);
    }

    [Fact]
    public void TheStatisticsShowTheClubsGamesAndTheirChart()
    {
        PlayInRiverClub();
        Enter(User("+79000000004"), "River Club");
        Game.Do("tap manageButton");
        Game.Do("tap statisticButton");
        // One game in the club, shown as one out of one.
        Assert.True(Game.Shows("statistic/allGamesCount \"1 / 1\""), EngineHost.Screen());
        // Dates are taken in UTC: dd/MM on the chart axis and dd.MM.yyyy in the point's popup.
        string today = System.DateTime.UtcNow.ToString("dd/MM");
        Assert.Contains("chart/content/XAxis \"" + today + "\"", EngineHost.Screen());
        Game.Do("tap chart/content/data/line1/point");
        Assert.True(Game.Shows("chartValuePopup(Clone)/text \"" + Text("Date") + ": " + System.DateTime.UtcNow.ToString("dd.MM.yyyy") + "\\n" + Text("TotalGames") + ": 1\\n" + Text("Clubs.Won") + ": 1\""));
        Game.Do("choose chartDropdown 1");
        // The second chart option shows the rake, which is 0 for this game.
        Assert.True(Game.Shows("statistic/rakeLegend"));
        Assert.Contains("chart/content/data/line0/point \"0\"", EngineHost.Screen());

        Game.Do("choose gameTypeDropdown 1");
        // The first game type in the list has no games, so the chart shows no data and the counts
        // are zero.
        Assert.True(Game.Shows("statistic/noDataText"));
        Assert.Contains("statistic/allGamesCount \"0 / 0\"", EngineHost.Screen());
        Game.Do("choose gameTypeDropdown 3");
        // Raising the start date by a day and a year leaves no games in the chosen range.
        Game.Do("tap fromDateSelectButton");
        Game.Do("tap DatePicker/dayUpButton");
        Game.Do("tap DatePicker/yearUpButton");
        Game.Do("tap DatePicker/okButton");
        Assert.True(Game.Shows("statistic/noDataText"));
    }

    private static UnityEngine.UI.Text Child(Component owner, string parent, string name)
    {
        // Searches inactive children too and matches both the text's name and its parent's name,
        // because several views hold a text called headerText; gives null when nothing matches.
        return System.Array.Find(owner.GetComponentsInChildren<UnityEngine.UI.Text>(true), t => t.name == name && t.transform.parent.name == parent);
    }

    [Fact]
    public void EachOperationTypeShowsItsOwnSubView()
    {
        Game.Start();
        // Finds the history item even while it is inactive, since the game was started with no
        // signed-in user.
        var item = Object.FindObjectOfType<ClubOperationHistoryItem>(true);
        // Indexed by operation_type: the child expected active for each type, several types
        // sharing one child; the last entry is null, so for that type every child must be hidden.
        string[] views = { "transferView", "commissionHistory", "commissionTournament", "masterclubCommission", "masterclubCommission", "commissionHistory", "commissionTournament",
            "masterclubCommission", "masterclubCommission", "winningHistoryItem", "winningHistoryItem", "gameCompensation", "gameCompensation", "selfOperation", "selfOperation",
            "tRegistrationHistory", "tRegistrationHistory", "tRebuyHistoryItem", "tRebuyHistoryItem", null };
        for (int type = 0; type < views.Length; type++)
        {
            item.SetView(new ClubOperationHistoryData { operation_type = type, ts = "0", amount = 1 });
            foreach (Transform view in item.transform)
            {
                // Every child but the expected one must be inactive; the message names the type
                // and the child when this fails.
                Assert.True(view.gameObject.activeSelf == (view.name == views[type]), type + " " + view.name);
            }
        }
        item.SetView(new ClubOperationHistoryData { operation_type = 9, ts = "0", amount = 1 });
        // Types 9 and 10 share a view; 9 shows the localized winning header, while 10 with a
        // negative amount shows the literal Loss.
        Assert.Equal(Text("Winning"), Child(item, "winningHistoryItem", "headerText").text);
        item.SetView(new ClubOperationHistoryData { operation_type = 10, ts = "0", amount = -1 });
        Assert.Equal("Loss", Child(item, "winningHistoryItem", "headerText").text);

        var transfer = item.GetComponentInChildren<TransferUIView>(true);
        // ts is in milliseconds: 86400000 is one day after the epoch, shown as 02-01-1970
        // 00:00:00; initiator 0 shows as the platform with an empty id, and a positive amount gets
        // a plus sign.
        item.SetView(new ClubOperationHistoryData { operation_type = 0, ts = "86400000", amount = 5, initiator_id = 0 });
        Assert.Equal((Text("Return2"), Text("Platform"), "", "+5", "02-01-1970\n00:00:00"), (transfer.headerText.text, transfer.NameText.text, transfer.idText.text, transfer.AmountText.text, transfer.DateTimeText.text));
        // Amounts are shown to two decimals, so -2.456 becomes -2.46, and a nonzero initiator
        // shows its name and the participant-ID label followed by 7.
        item.SetView(new ClubOperationHistoryData { operation_type = 0, ts = "0", amount = -2.456f, initiator_id = 7, name = "Seven", referal_id = 8, referal_name = "Eight" });
        Assert.Equal((Text("Issued"), "Seven", Text("TopMenu.ParticipantID") + 7, "-2.46"), (transfer.headerText.text, transfer.NameText.text, transfer.idText.text, transfer.AmountText.text));
        // A negative amount is coloured red.
        Assert.Equal(Color.red, transfer.AmountText.color);
    }
}
