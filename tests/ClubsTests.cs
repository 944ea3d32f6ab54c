using System.Net.Http;
using UnityEngine;
using Xunit;

/// <summary>
/// The clubs screen and the club's game-type picker, run through the menu scene as the start
/// declares it, with the clubs of the game server stand-in's data file (101 and 102).
/// </summary>
public class ClubsTests
{
    /// <summary>
    /// Posts the join with agent_id 0 unless given one; the reply is not read, so a failed join
    /// only shows up in later screen checks.
    /// </summary>
    public static void Join(string hash, long clubId, long agentId = 0)
    {
        using var http = new HttpClient();
        Game.Post(http, "service/clubs/join_user", "{\"user_hash\":\"" + hash + "\",\"club_id\":" + clubId + ",\"agent_id\":" + agentId + "}");
    }

    /// <summary>
    /// Joins the user to the clubs and opens the clubs screen in a new game.
    /// </summary>
    public static void OpenClubs(string hash, params long[] clubs)
    {
        foreach (long club in clubs)
        {
            Join(hash, club);
        }
        // The joins come before Start, so the new game already sees those clubs.
        Game.Start(prepare: folder => PlayerPrefs.SetString("user_hash", hash));
        Assert.True(Game.Shows("MainBottomMenuScreen/clubsButton"), EngineHost.Screen());
        Game.Do("tap clubsButton");
    }

    [Fact]
    public void ClubsListsTheUsersClubsAndSelectsOne()
    {
        OpenClubs(Game.SignUp("+79005551001"), 101, 102);
        // The row for 101 is the second, and its presence means the whole list has been drawn.
        Assert.True(Game.Shows("clubItem(Clone)#2/clubNameText \"Backgammon Club\""));
        string screen = EngineHost.Screen();
        Assert.Contains("content/clubItem(Clone)#1/clubNameText \"Night Club\"", screen);
        Assert.Contains("clubItem(Clone)#2/iDText \"ID: 101\"", screen);
        Assert.Contains("clubItem(Clone)#2/userStateIcon/label \"member\"", screen);
        // With two clubs, Night Club is listed first and is the one shown in the info panel.
        Assert.Contains("clubsScroll/clubInfo/nameText \"Night Club\"", screen);

        // Tapping a row selects it and moves the info panel to that club.
        Game.Do("tap clubItem(Clone)#2");
        Assert.True(Game.Shows("clubsScroll/clubInfo/nameText \"Backgammon Club\""));
        Assert.Contains("clubInfo/idText \"ID: 101\"", EngineHost.Screen());

        OpenClubs(Game.SignUp("+79005551002"));
        Assert.True(Game.Shows("ClubBottomButtons/joinClubButton"));
        // A user with no clubs gets the join button and no rows.
        Assert.DoesNotContain("clubItem(Clone)", EngineHost.Screen());
        Assert.DoesNotContain("createClubButton", EngineHost.Screen());
        // Enter with no club selected throws in its handler: the exception is logged and the game goes on.
        Assert.StartsWith("exception: NullReferenceException", EngineHost.Command("tap clubsScroll/enterClubButton"));
        // One frame runs after the exception to show that the game keeps working.
        EngineHost.Frame();
        Assert.Contains("ClubBottomButtons/joinClubButton", EngineHost.Screen());
    }

    [Fact]
    public void JoinAndCreateAClub()
    {
        OpenClubs(Game.SignUp("+79005551003"));
        Assert.True(Game.Shows("joinClubButton"));
        Game.Do("tap joinClubButton");
        Game.Do("type JoinClubPopup/clubId 999");
        Game.Do("tap joinCLubButton");
        // An id missing from the data file gives the CLUB_NOT_EXISTS text from the code-to-message
        // table.
        Assert.True(Game.Shows("InfoPopup/messageText \"" + ResponseCodesMessages.messages[ResponseCodes.CLUB_NOT_EXISTS] + "\""));
        Game.Do("tap okButton");
        // With the server out of reach the error shows, and the join button is back for another try.
        NetworkHelper.host = "http://127.0.0.1:1/api/";
        Game.Do("tap joinClubButton");
        Game.Do("tap joinCLubButton");
        Assert.True(Game.Shows("InfoPopup/headerText \"" + LocalizationManager.LangDictionary["Error"] + "\""));
        Scenes.Configure(Game.ServerUrl);
        Game.Do("tap okButton");
        Game.Do("tap joinClubButton");
        Game.Do("type JoinClubPopup/clubId 10x");
        // Input that is not a number, such as 10x, reads as club id 0.
        Assert.Equal(0, Object.FindObjectOfType<JoinClubPopup>().ClubId);
        Game.Do("type JoinClubPopup/clubId 102");
        Game.Do("tap joinCLubButton");
        Assert.True(Game.Shows("InfoPopup/headerText \"" + LocalizationManager.LangDictionary["Succesfully"] + "\""));
        // A successful join adds the club to the list.
        Assert.True(Game.Shows("clubItem(Clone)/clubNameText \"Night Club\""));

        // The data file starts this phone with 150000 diamonds, enough to create a club.
        OpenClubs(Game.SignUp("+79000000001"));
        Assert.True(Game.Shows("createClubButton"));
        Game.Do("tap createClubButton");
        Game.Do("type ClubCreatePopup/clubName My Club");
        Game.Do("tap ClubCreatePopup/createButton");
        // The new club is listed with the creator mark, and the create button is gone.
        Assert.True(Game.Shows("clubItem(Clone)/createIconIcon/label \"creator\""));
        Assert.Contains("clubItem(Clone)/clubNameText \"My Club\"", EngineHost.Screen());
        Assert.DoesNotContain("createClubButton", EngineHost.Screen());
    }

    [Fact]
    public void EnterAClubPickAGameTypeAndGoBack()
    {
        OpenClubs(Game.SignUp("+79005551004"), 101);
        Assert.True(Game.Shows("clubItem(Clone)"));
        Game.Do("tap enterClubButton");
        Assert.True(Game.Shows("GamesTypesList/shortBackgammonGameButton"));
        string screen = EngineHost.Screen();
        Assert.Contains("GamesTypesList/backgammonGameButton", screen);
        Assert.Contains("GamesTypesList/ralvevexGameButton", screen);
        Assert.Contains("GamesTypesList/tournamentLobbyButton", screen);
        Assert.DoesNotContain("clubsScroll", screen);
        // Entering a club stores its id as lastClubId.
        Assert.Equal("101", PlayerPrefs.GetString("lastClubId"));

        Game.Do("tap shortBackgammonGameButton");
        Assert.True(Game.Shows("Games/tabs/goldTab"));
        // Only the short backgammon list is created for that game type.
        Assert.NotNull(Object.FindObjectOfType<ShortBackgammon.ShortBackgammonGamesList>());
        Assert.Null(Object.FindObjectOfType<HighLowGame.RalvevexGamesList>());
        Game.Do("tap panelClub/backButton");
        Assert.True(Game.Shows("GamesTypesList/ralvevexGameButton"));
        Game.Do("tap clubsButton");
        Assert.True(Game.Shows("clubsScroll/enterClubButton"));
        Assert.DoesNotContain("panelClub", EngineHost.Screen());

        // With no game types allowed, entering the club shows the under-construction notice
        // instead of the list.
        UserDataManager.Instance.game_types = new int[0];
        Game.Do("tap enterClubButton");
        Assert.True(Game.Shows("InfoPopup/messageText \"" + LocalizationManager.LangDictionary["ResponseCodes.UNDER_CONSTRUCTION2"] + "\""));
    }

    [Fact]
    public void ClubsAreOrderedCreatorAgentOtherAndTheFirstIsSelected()
    {
        // The data file makes this phone an agent of club 102 and gives it the diamonds for a club.
        string hash = Game.SignUp("+79000000002");
        using (var http = new System.Net.Http.HttpClient())
        {
            Game.Post(http, "service/clubs/create_club", "{\"user_hash\":\"" + hash + "\",\"name\":\"Own Club\",\"info\":\"\"}");
        }
        // Joining 101 after the create gives three clubs: the created one, 102 from the data file
        // and 101.
        OpenClubs(hash, 101);
        // The third row, a plain membership, means the whole list has been drawn.
        Assert.True(Game.Shows("clubItem(Clone)#3/userStateIcon/label \"member\""));
        string screen = EngineHost.Screen();
        Assert.Contains("clubItem(Clone)#1/createIconIcon/label \"creator\"", screen);
        Assert.Contains("clubItem(Clone)#1/clubNameText \"Own Club\"", screen);
        Assert.Contains("clubItem(Clone)#2/agentIconIcon/label \"agent\"", screen);
        Assert.Contains("clubItem(Clone)#2/clubNameText \"Night Club\"", screen);
        Assert.Contains("clubItem(Clone)#3/clubNameText \"Backgammon Club\"", screen);
        // Rows go creator, then agent, then member, and the first one is selected in the info
        // panel.
        Assert.Contains("clubsScroll/clubInfo/nameText \"Own Club\"", screen);
        Assert.Contains("clubsScroll/clubInfo/creatorIcon/label", screen);
    }
}
