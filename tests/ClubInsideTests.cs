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
    private static string Text(string key) => LocalizationManager.LangDictionary[key];

    /// <summary>
    /// Opens the clubs screen (joining the clubs first) and enters the club of that name.
    /// </summary>
    private static void Enter(string hash, string name, params long[] join)
    {
        ClubsTests.OpenClubs(hash, join);
        Assert.True(Game.Shows("clubNameText \"" + name + "\""), EngineHost.Screen());
        string row = Regex.Match(EngineHost.Screen(), "(clubItem\\(Clone\\)(#\\d+)?)/clubNameText \"" + name + "\"").Groups[1].Value;
        Game.Do("tap " + row);
        Game.Do("tap enterClubButton");
        Assert.True(Game.Shows("ClubMenu/messagesButton"));
    }

    /// <summary>
    /// Creates a club over HTTP for a phone that has the diamonds, and returns its id.
    /// </summary>
    private static long CreateClub(string hash, string name)
    {
        using var http = new HttpClient();
        return JsonUtility.FromJson<IdResponse>(Game.Post(http, "service/clubs/create_club", "{\"user_hash\":\"" + hash + "\",\"name\":\"" + name + "\",\"info\":\"\"}")).content;
    }

    [System.Serializable]
    private class IdResponse : ServerResponse
    {
        public new long content;
    }

    private static void Write(string subject, string text)
    {
        Game.Do("tap createMessageButton");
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
        Enter(Game.SignUp("+79000000004"), "River Club");
        Game.Do("tap messagesButton");
        Assert.True(Game.Shows("MessagesList/textNoHistory"));
        Game.Do("tap createMessageButton");
        Assert.DoesNotContain("allToggles", EngineHost.Screen());
        Game.Do("tap MessageForm/sendButton");
        Assert.True(Game.Shows("InfoPopup/messageText \"" + Text("Different.EnterMessageSubject") + "\""));
        Game.Do("tap okButton");
        Game.Do("type subjectInputField Meeting");
        Game.Do("tap MessageForm/sendButton");
        Assert.True(Game.Shows("InfoPopup/messageText \"" + Text("Different.EnterMessageText") + "\""));
        Game.Do("tap okButton");
        Game.Do("tap MessageForm/closeButton");
        Write("Meeting", "Friday at eight");
        Assert.True(Game.Shows("messageItem(Clone)/subjectText \"Meeting\""));

        string member = Game.SignUp("+79005552001");
        string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests", System.Guid.NewGuid().ToString("N"));
        ClubsTests.Join(member, 103);
        Game.Start(folder, prepare: f => PlayerPrefs.SetString("user_hash", member));
        Game.Do("tap clubsButton");
        Assert.True(Game.Shows("clubItem(Clone)/unreadBadge/icon \"new\""));
        Assert.Contains("clubItem(Clone)/unreadBadge/count \"1\"", EngineHost.Screen());
        Game.Do("tap enterClubButton");
        Game.Do("tap messagesButton");
        Assert.True(Game.Shows("messageItem(Clone)/unreadMark \"unread\""));
        Assert.DoesNotContain("createMessageButton", EngineHost.Screen());
        Game.Do("tap messageItem(Clone)");
        Assert.True(Game.Shows("MessageContent/message \"Friday at eight\""));
        Assert.DoesNotContain("editMessageButton", EngineHost.Screen());
        Assert.Contains("ClubMenu/messagesButton/unreadBadge/count \"0\"", EngineHost.Screen());
        Game.Do("tap MessageContent/backButton");
        Assert.True(Game.Shows("messageItem(Clone)/subjectText \"Meeting\""));
        Assert.DoesNotContain("unreadMark", EngineHost.Screen());

        Game.Start(folder);
        Game.Do("tap clubsButton");
        Assert.True(Game.Shows("clubItem(Clone)/unreadBadge/count \"0\""));
        Assert.DoesNotContain("unreadBadge/icon", EngineHost.Screen());
    }

    [Fact]
    public void TheOwnerWritesToAgentsOnlyAndTheEditKeepsTheAudience()
    {
        string owner = Game.SignUp("+79000000006");
        long club = CreateClub(owner, "Owners Club");
        Enter(owner, "Owners Club");
        Game.Do("tap messagesButton");
        Game.Do("tap createMessageButton");
        Assert.True(Game.Shows("audience/allToggles [x]"));
        Game.Do("tap audience/agentsToggles");
        Assert.True(Game.Shows("audience/allToggles [ ]"));
        Write("Agents", "Rates go up");
        Game.Do("tap messageItem(Clone)");
        Game.Do("tap editMessageButton");
        Assert.True(Game.Shows("audience/agentsToggles [x]"));
        Assert.Contains("MessageForm/sendButton/Text \"" + Text("Save") + "\"", EngineHost.Screen());
        Game.Do("type messageInputField Rates go down");
        Game.Do("tap MessageForm/sendButton");
        Game.Do("tap confirmButton");
        Assert.True(Game.Shows("InfoPopup/messageText \"" + Text("MessageModified") + "\""));

        using var http = new HttpClient();
        string clubs = Game.Post(http, "service/clubs/get_clubs", "{\"user_hash\":\"" + owner + "\"}");
        string hash = Regex.Match(clubs, "\"club_hash\":\"(\\w+)\"").Groups[1].Value;
        string messages = Game.Post(http, "service/client/get_club_messages", "{\"user_hash\":\"" + owner + "\",\"club_hash\":\"" + hash + "\"}");
        Assert.Contains("\"message\":\"Rates go down\",\"only_agents\":true", messages);

        // A plain member neither sees a message for agents nor counts it.
        string member = Game.SignUp("+79005552002");
        ClubsTests.Join(member, club);
        Assert.Contains("\"content\":[]", Game.Post(http, "service/client/get_club_messages", "{\"user_hash\":\"" + member + "\",\"club_hash\":\"" + hash + "\"}"));
        Assert.Contains("\"messages_ids\":[]", Game.Post(http, "service/clubs/get_clubs", "{\"user_hash\":\"" + member + "\"}"));
    }

    [Fact]
    public void AClubListsItsSubclubsAndOpensOne()
    {
        string subclubAgent = Game.SignUp("+79000000004");
        Enter(Game.SignUp("+79000000002"), "Night Club");
        Game.Do("tap subclubsButton");
        Assert.True(Game.Shows("subclubItem(Clone)/clubName \"River Club\""));
        string screen = EngineHost.Screen();
        Assert.Contains("subclubItem(Clone)/clubIdText \"ID: 103\"", screen);
        Assert.Contains("subclubItem(Clone)/clubAmountText \"0\"", screen);
        Assert.Matches("subclubItem\\(Clone\\)/userCount \"" + Text("Clubs.Participants") + ": [1-9]", screen);
        Game.Do("tap subclubItem(Clone)");
        Assert.True(Game.Shows("ClubDetailPopup/clubIdText \"ID: 103\""));

        Enter(subclubAgent, "River Club");
        Game.Do("tap subclubsButton");
        Assert.True(Game.Shows("Subclubs/noSubclubs"));
    }

    [Fact]
    public void OnlyTheCreatorDeletesTheClubAfterTypingItsId()
    {
        string owner = Game.SignUp("+79000000007");
        long club = CreateClub(owner, "Short Club");
        Enter(Game.SignUp("+79000000002"), "Night Club");
        Game.Do("tap manageButton");
        Assert.True(Game.Shows("mainContent/statisticButton"));
        Assert.DoesNotContain("removeClubButton", EngineHost.Screen());

        Enter(owner, "Short Club");
        Game.Do("tap manageButton");
        Game.Do("tap removeClubButton");
        Game.Do("type clubIdInput 1" + club);
        Game.Do("tap ClubRemoveConfirmationPopup/confirmButton");
        Assert.Contains("ClubRemoveConfirmationPopup/messageText", EngineHost.Screen());
        Game.Do("type clubIdInput " + club);
        Game.Do("tap ClubRemoveConfirmationPopup/confirmButton");
        Assert.True(Game.Shows("ClubBottomButtons/createClubButton"));
        Assert.DoesNotContain("Short Club", EngineHost.Screen());
        Assert.DoesNotContain("panelClub", EngineHost.Screen());
    }
}
