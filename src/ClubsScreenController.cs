/*
 * Drives the clubs screen: it fetches the user's clubs, lists the active ones with creator clubs
 * first, and opens the chosen club's panel. GetClubs posts the user hash, builds ClubUIView rows,
 * updates the bottom buttons and clicks the top row. Rows report back through ClubSelected, which
 * stores selectedClub for EnterClub. EnterClub copies the club's hash, role and info into
 * ClubController and the history, replenishment and management components, then shows either the
 * game types list or a single game list. Back walks the in-club views one level at a time, and the
 * join and create popups take the place of the club scroll.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Club record from get_clubs, filled by JsonUtility, so the field names follow the server's keys.
/// The relation field decides the sort group and whether the admin or the member branch of
/// EnterClub runs.
/// </summary>
[Serializable]
public class ClubModel
{
    public long club_id;

    public string name = "";

    public string info = "";

    public string club_hash = "";

    public string avatar = ""; // Complete path for downloading the club avatar

    public int percent;

    public string relation = ""; // creator, agent or another relation

    /// <summary>
    /// Passed on to ClubController only in the creator and agent branch of EnterClub.
    /// </summary>
    public bool subclub;

    /// <summary>
    /// Clubs with active false get no row and do not count toward userHasCreatedClub.
    /// </summary>
    public bool active;
    
    public long[] messages_ids;
}

public class ClubsScreenController : ScreenComponent
{
    private NetworkHelper networkHelper = new NetworkHelper();

    public ClubInfo clubInfo;

    /// <summary>
    /// Each of these is deactivated when a club is entered.
    /// </summary>
    public GameObject[] hideObjects;

    public GameObject panelClub;

    public GameObject gameTypesList;

    public GameObject gamesList;
    
    public GameObject Replenishment;

    public GameObject CashTransfers;
    
    public GameObject CashCommision;

    public GameObject Manage;

    public RectTransform prefabClubItem;

    public RectTransform content;

    public GameObject joinCLubButton;

    public GameObject joinCLubLoadingIndicator;

    public GameObject clubsScroll;

    public GameObject loadingIndicator;

    public Texture2D clubAvatarTexture;

    public ClubBottomButtonsController clubBottomButtons;

    public JoinClubPopup joinClubPopup;

    public ClubCreatePopup clubCreatePopup;

    /// <summary>
    /// Set by ClubSelected or by the tournament hall lookup in GetClubs; EnterClub reads it, so a
    /// club must be chosen before EnterClub runs.
    /// </summary>
    private ClubModel selectedClub;

    public GameObject GamesTypesList;
    public GameObject GamesList;
    public GameObject TournamentHall;
    
    public ClubOperationHistory clubOperationHistory; 

    #region Get data from server and process

    [Serializable]
    private class ClubsFromServer : ServerResponse
    {
        public ClubModel[] content;
    }

    [Serializable]
    public class JoinClub : ServerRequest
    {
        public long club_id; // Id of the club you are going to join
        public long agent_id; // Id of the agent to whom to apply
    }

    #endregion

    #region RectTransform and avatar

    public void SetAvatar(Texture2D avatar)
    {
        clubAvatarTexture = avatar;
    }
    
    #endregion
    
    /// <summary>
    /// Draws the bottom buttons once for the current data, then again whenever UserDataManager
    /// reports a change; OnDestroy removes the handler.
    /// </summary>
    private void Start()
    {
        UserDataUpdated();
        UserDataManager.Instance.userDataUpdated += UserDataUpdated;
    }

    private void OnDestroy()
    {
        // The manager may no longer exist when this object is destroyed, so the handler is removed
        // only if it is still there.
        if (UserDataManager.Instance != null)
        {
            UserDataManager.Instance.userDataUpdated -= UserDataUpdated;
        }
    }

    private void UserDataUpdated()
    {
        clubBottomButtons.UpdateButtonsView();
    }
    
    /// <summary>
    /// Each enable hides the join popup and reloads the list, so returning to the screen always
    /// requests fresh data.
    /// </summary>
    public void OnEnable()
    {
        clubsScroll.SetActive(true); // Required when navigating from ClubAdmin
        joinClubPopup.gameObject.SetActive(false);
        GetClubs();
    }

    /// <summary>
    /// When the screen is already visible, the same command acts as a back step instead of showing
    /// it again.
    /// </summary>
    public override void Show()
    {
        if (gameObject.activeInHierarchy) Back(); else base.Show();
    }
    
    /// <summary>
    /// Checks the in-club views in a fixed order. From the game types list it closes the panel and
    /// returns to the club list. From a game list it returns to the game types list, and from a
    /// tournament lobby it returns to the hall. Otherwise it goes to the game types list or the
    /// games. It does nothing when the club panel is closed.
    /// </summary>
    public void Back()
    {
        if (panelClub.activeInHierarchy)
        {
            if (gameTypesList.activeInHierarchy)
            {
                panelClub.SetActive(false);
                clubsScroll.SetActive(true);
                return;
            }

            if (gamesList.activeInHierarchy)
            {
                //game types intent
                panelClub.GetComponent<ClubController>().ShowInClubScreen("GamesTypesList");
                return;
            }

            ClubController controller = panelClub.GetComponent<ClubController>();
            if (controller.tournamentLobby.activeInHierarchy)
            {
                //tournament hall intent
                controller.ActivateScreen("TournamentHallContainer");
                controller.HideInClubScreen("TournamentLobby");
                return;
            }

            // If a game type was picked (not -1) and the tournament hall is not open, this returns
            // to that type's game list. From the hall, the code falls through to the game types
            // list.
            if (gamesList.GetComponent<GamesLobbyList>().selectedGameType != -1 && !controller.tournamentHall.activeInHierarchy)
            {
                //games intent
                Debug.Log("ShowGames");
                controller.ShowInClubScreen("Games");
                return;
            }

            //game types intent
            controller.ShowInClubScreen("GamesTypesList");
        }
    }

    public void ShowJoinClubPopup()
    {
        clubsScroll.SetActive(false);
        joinClubPopup.gameObject.SetActive(true);
    }

    public void HideJoinClubPopup()
    {
        clubsScroll.SetActive(true);
        joinClubPopup.gameObject.SetActive(false);
    }

    public void ShowCreateClubPopup()
    {
        clubsScroll.SetActive(false);
        clubCreatePopup.gameObject.SetActive(true);
    }

    public void HideCreateClubPopup()
    {
        clubsScroll.SetActive(true);
        clubCreatePopup.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides the join button behind a spinner while the request runs, so the user cannot press it
    /// again in the meantime.
    /// </summary>
    public void JoinUser()
    {
        joinCLubButton.gameObject.SetActive(false);
        joinCLubLoadingIndicator.SetActive(true);

        string userHash = UserInfo.UserHash;
        JoinClub c = new JoinClub();
        // The popup's getters return 0 for text that is not a number, so invalid input arrives
        // here as id 0.
        c.club_id = joinClubPopup.ClubId;
        c.agent_id = joinClubPopup.AgentId;
        c.user_hash = userHash;
        string json = JsonUtility.ToJson(c);
        StartCoroutine(
            networkHelper.Post("service/clubs/join_user", json, response =>
                {
                    joinCLubButton.gameObject.SetActive(true);
                    joinCLubLoadingIndicator.SetActive(false);

                    ServerResponse serverResponse = JsonUtility.FromJson<ServerResponse>(response);

                    if (serverResponse.success)
                    {
                        PopupsController.GetPopup<InfoPopup>()
                            .ShowDialog(LocalizationManager.LangDictionary["Succesfully"], LocalizationManager.LangDictionary["Different.SuccessfullyJoinedClub"]);
                    }
                    else
                    {
                        PopupsController.GetPopup<InfoPopup>()
                            .ShowDialog(LocalizationManager.LangDictionary["Error"],
                                ResponseCodesMessages.messages[serverResponse.code]);
                    }

                    // Whether the join succeeded or not, the popup closes and the list reloads, so
                    // a newly joined club appears.
                    HideJoinClubPopup();
                    GetClubs();
                }
                , httpError =>
                {
                    // On HTTP failure the join button is restored for the next try; the list is not
                    // reloaded.
                    joinCLubButton.gameObject.SetActive(true);
                    joinCLubLoadingIndicator.SetActive(false);
                    HideJoinClubPopup();
                    PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], httpError);
                }
            )
        );
    }

    public void GetClubs()
    {
        // The info panel and old rows are reset before the request, so nothing stale shows while
        // loading.
        clubInfo.SetDefaultState();
        CleanClubs();
        loadingIndicator.SetActive(true);
        string userHash = UserInfo.UserHash;
        ServerRequest c = new ServerRequest();
        c.user_hash = userHash;
        string json = JsonUtility.ToJson(c);
        StartCoroutine(
            networkHelper.Post("service/clubs/get_clubs", json, response =>
            {
                loadingIndicator.SetActive(false);

                ClubsFromServer clubsResponse = JsonUtility.FromJson<ClubsFromServer>(response);
                CreateClubsUI(clubsResponse.content, prefabClubItem);
                // The lookup below searches the whole reply, inactive clubs included, for the club
                // that a TournamentHallActivator asks for.
                TournamentHallActivator tournamentHallActivator = FindObjectOfType<TournamentHallActivator>();

                if (tournamentHallActivator != null && tournamentHallActivator.goToTournamentHall)
                {
                    for (int i = 0; i < clubsResponse.content.Length; i++)
                    {
                        if (tournamentHallActivator.club_id == clubsResponse.content[i].club_id)
                        {
                            selectedClub = clubsResponse.content[i];
                            break;
                        }
                    }
                    // selectedClub may still hold an earlier choice if the id is not found, so
                    // the club is entered only when it is the requested one.
                    if (selectedClub != null && selectedClub.club_id == tournamentHallActivator.club_id)
                    {
                        EnterClub();
                    }

                    // The hall is shown even when no matching club was entered.
                    ShowTournamentHall();
                }
            }
            )
        );
    }

    /// <summary>
    /// Orders rows as creator, agent, then others, and clicks the top row. The list is rebuilt as
    /// others, agents, creators, and each row is moved to sibling index 0 in turn, so the last one
    /// moved ends on top. For example, rows A (other), B (agent) and C (creator) end as C, B, A,
    /// and C is clicked. Within a group the server's order is reversed. Nothing is clicked when
    /// there are no rows.
    /// </summary>
    private void SortClubs()
    {
        List<ClubUIView> clubUIViews = new List<ClubUIView>(content.GetComponentsInChildren<ClubUIView>());
        List<ClubUIView> creatorClubs = new List<ClubUIView>(); // Will be in first place
        List<ClubUIView> agentClubs = new List<ClubUIView>(); // in second place
        List<ClubUIView> otherClubs = new List<ClubUIView>(); // In last place

        foreach (ClubUIView clubUIView in clubUIViews)
        {
            if (clubUIView.clubModel.relation.Equals("creator"))
            {
                creatorClubs.Add(clubUIView);
            }
            else if (clubUIView.clubModel.relation.Equals("agent"))
            {
                agentClubs.Add(clubUIView);
            }
            else
            {
                otherClubs.Add(clubUIView);
            }
        }

        clubUIViews.Clear();
        clubUIViews.AddRange(otherClubs);
        clubUIViews.AddRange(agentClubs);
        clubUIViews.AddRange(creatorClubs);

        for (var index = 0; index < clubUIViews.Count; index++)
        {
            clubUIViews[index].transform.SetSiblingIndex(0);
            if (index == clubUIViews.Count - 1) clubUIViews[index].Click();
        }
    }

    public void CleanClubs()
    {
        foreach (Transform eachContent in content)
        {
            Destroy(eachContent.gameObject);
        }
    }

    /// <summary>
    /// Creates a row for each active club; SetParent with false keeps the prefab's local layout
    /// rather than its world position.
    /// </summary>
    private void CreateClubsUI(ClubModel[] clubs, RectTransform prefabClub)
    {
        bool userHasCreatedClub = false;

        foreach (var club in clubs)
        {
            if (club.active)
            {
                if (club.relation == "creator") userHasCreatedClub = true;
                var addedClub = Instantiate(prefabClub.gameObject);
                addedClub.transform.SetParent(content, false);
                InitializeClubView(addedClub, club);
            }
        }

        // The bottom buttons learn whether the user created any listed club before sorting selects
        // the first row.
        clubBottomButtons.userHasCreatedClub = userHasCreatedClub;
        clubBottomButtons.UpdateButtonsView();
        SortClubs();
    }

    private void InitializeClubView(GameObject clubGameObject, ClubModel club)
    {
        var clubView = clubGameObject.GetComponent<ClubUIView>();
        clubView.FillData(club);
    }

    /// <summary>
    /// Called by a row when it is clicked, including the click that SortClubs makes on the top row.
    /// It fills the info panel and stores the club for EnterClub.
    /// </summary>
    public void ClubSelected(ClubModel clubModel)
    {
        selectedClub = clubModel;
        clubInfo.FillInfo(
            clubModel.avatar,
            clubModel.name,
            "ID: " + clubModel.club_id,
            clubModel.info,
            clubModel.percent,
            clubModel.relation.Equals("creator"),
            clubModel.relation.Equals("agent"));
    }

    #region Enter club and draw table data

    public void EnterClub()
    {
        // With no game types the club cannot be entered: an error dialog appears and no view
        // changes.
        if (UserDataManager.Instance.game_types.Length == 0)
        {
            PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["TopMenu.Error"], LocalizationManager.LangDictionary["ResponseCodes.UNDER_CONSTRUCTION2"], null, 10);
            return;
        }

        ClubModel club = selectedClub;

        bool creator = club.relation == "creator";

        bool agent = club.relation == "agent";

        var game_types = UserDataManager.Instance.game_types;

        if (game_types == null || game_types.Length == 0)
        {
            return;
        }

        // The club id is saved before any view changes.
        GameUtil.SetLastClubId(club.club_id);

        GamesTypesList.SetActive(false);

        for (var i = 0; i < hideObjects.Length; i++)
        {
            hideObjects[i].SetActive(false);
        }

        ClubController controller = panelClub.GetComponent<ClubController>();

        var cashTransferHistoryController = CashTransfers.GetComponent<CashTransferHistoryController>();

        controller.messagesIds = club.messages_ids;

        // Creators and agents get the admin setup. Replenishment, transfer history, commission
        // history and club management all receive the club hash, and the controller receives the
        // sub-club flag and a role-aware avatar. Other members set up only the controller,
        // replenishment and transfer history.
        if (creator || agent)
        {
            #region Admin

            Replenishment.GetComponent<Replenishment>().club_hash = club.club_hash;
                
            var cashCommisionController = CashCommision.GetComponent<CashCommissionHistoryController>();

            var manageClub = Manage.GetComponent<ManageClub>();

            // Chained assignment: all four components receive the same club hash.
            controller.club_hash = cashTransferHistoryController.club_hash = cashCommisionController.club_hash = manageClub.club_hash = club.club_hash;

            controller.creator = cashTransferHistoryController.creator = cashCommisionController.creator = creator;

            controller.agent = cashTransferHistoryController.agent = cashCommisionController.agent = agent;

            controller.clubInfo.FillInfo(
                club.avatar,
                club.name,
                "ID: " + club.club_id,
                club.info,
                club.percent,
                club.relation.Equals("creator"),
                club.relation.Equals("agent")
            );

            controller.ClubId = club.club_id;

            controller.SetAvatar(club.avatar,agent,creator);

            controller.sublub = club.subclub;

            clubsScroll.SetActive(false);
            panelClub.SetActive(true);
            controller.GetBalanceParticipant();

            #endregion
        }
        else
        {
            Replenishment.GetComponent<Replenishment>().club_hash = club.club_hash;
            
            controller.club_hash = club.club_hash;

            controller.creator = creator;

            controller.agent = agent;

            controller.clubInfo.FillInfo(
                club.avatar,
                club.name,
                "ID: " + club.club_id,
                club.info,
                club.percent,
                club.relation.Equals("creator"),
                club.relation.Equals("agent")
            );

            controller.ClubId = club.club_id;

            controller.SetAvatar(club.avatar);

            cashTransferHistoryController.club_hash = club.club_hash;

            cashTransferHistoryController.creator = creator;

            cashTransferHistoryController.agent = agent;

            clubsScroll.SetActive(false);

            panelClub.SetActive(true);

            controller.GetBalanceParticipant();
        }

        // The in-club menu buttons are set up for the user's role in both branches.
        controller.gameObject.GetComponent<ClubMenuButtonsController>().Setup(agent, creator);

        // Several game types, or a single type of 0, open the type picker. A single other type
        // skips the picker: for example, game_types {3} sets selectedGameType to 3 and opens the
        // games list directly.
        if (game_types.Length > 1 || game_types[0] == 0)
        {
            //game types intent
            GamesTypesList.SetActive(true);
            GamesList.SetActive(false);
        }
        else if(game_types.Length == 1)
        {
            GamesList.GetComponent<GamesLobbyList>().selectedGameType = game_types[0];
            GamesTypesList.SetActive(false);
            GamesList.SetActive(true);
        }
    }

    #endregion
  
    public void ShowGameTypesList()
    {
        GamesTypesList.SetActive(true);
        GamesList.SetActive(false);
    }

    /// <summary>
    /// Each of these shortcuts sets the game type before enabling the list, so the list is enabled
    /// with the type already chosen.
    /// </summary>
    public void ShowBackgammonGames()
    {
        GamesTypesList.SetActive(false);
        GamesList.GetComponent<GamesLobbyList>().selectedGameType = Constants.GameTypes.LONG_BACKGAMMON;
        GamesList.SetActive(true);
    }

    public void ShowRalvevexGames()
    {
        GamesTypesList.SetActive(false);
        GamesList.GetComponent<GamesLobbyList>().selectedGameType = Constants.GameTypes.RALVEVEX;
        GamesList.SetActive(true);
    }
    public void ShowShortBackgammonGames()
    {
        GamesTypesList.SetActive(false);
        GamesList.GetComponent<GamesLobbyList>().selectedGameType = Constants.GameTypes.SHORT_BACKGAMMON;
        GamesList.SetActive(true);
    }

    /// <summary>
    /// GamesList keeps its current state; only the types list is hidden.
    /// </summary>
    public void ShowTournamentHall()
    {
        GamesTypesList.SetActive(false);
        TournamentHall.SetActive(true);
    }
}
