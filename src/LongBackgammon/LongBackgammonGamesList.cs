/*
 * Shows the long-backgammon lobby room list. It takes the lobby handler's cached games, filters
 * them by the selected tab's currency and, on the diamonds tab, by the saved games filter. It then
 * orders them and builds one list item per game under the room list parent. OnEnable subscribes to
 * connection and list-update events and, when already connected, redraws from the cache at once;
 * OnDisable unsubscribes and destroys the items. Choosing a room asks for confirmation and then
 * sends a join or spectator join through the handler, locking all room buttons until a failed join
 * calls EnterError.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using SharedBackgammon;
using ShortBackgammon;

namespace LongBackgammon
{
public class LongBackgammonGamesList : GamesList
{
    /// <summary>
    /// Used for games with no join participant; the in-process prefab below is used for games that
    /// have one.
    /// </summary>
    public GameObject roomListItemPrefab;
    public GameObject roomListGameInProcessPrefab;
    /// <summary>
    /// Set to true by the lobby handler's OnRoomListUpdate and reset in OnDisable. Until it is
    /// true, an empty result keeps the loading indicator on instead of showing the empty-games
    /// label.
    /// </summary>
    public bool pingRecieved;

    private LongBackgammonLobbyMessageHandler lobbyMessageHandler;
    /// <summary>
    /// Remembered so that items created later by ShowGames get the same button state that
    /// SetRoomsInteractable last applied.
    /// </summary>
    private bool roomInteractable = true;

    void Awake()
    {
        // Looked up once. OnEnable, TabSelected and UpdateRooms use it without a null check, so
        // such a handler must exist in the scene.
        lobbyMessageHandler = UnityEngine.Object.FindObjectOfType<LongBackgammonLobbyMessageHandler>();
    }

    public void OnEnable()
    {
        // Buttons are unlocked on every enable because a join attempt from an earlier visit may
        // have left them locked.
        ClearRoomList();
        SetRoomsInteractable(true);

        // Subscribing before the state check means a connection that arrives later still shows the
        // filter button and lobby objects.
        AMQPConnectionManager.Instance.Connected += Connected;

        if (!AMQPConnectionManager.Instance.IsConnected)
        {
            Disconnected();
        }
        else
        {
            Connected();
            // Draws straight from the cache already held by the handler rather than waiting for
            // the next lobby update.
            GamesListUpdated(lobbyMessageHandler.cachedGames);
        }

        // Only fully registered users get the tabs. Everyone else is pinned to tab 0, so
        // GamesListUpdated shows them gold games only.
        if (UserDataManager.Instance.FullRegistration)
        {
            gameLobbyList.tabsController.tabSelected += TabSelected;
            gameLobbyList.tabsController.gameObject.SetActive(true);
        }
        else
        {
            gameLobbyList.tabsController.gameObject.SetActive(false);
            gameLobbyList.tabsController.selectedIndex = 0;
        }

        lobbyMessageHandler.gamesListUpdated += GamesListUpdated;
    }

    private void OnDisable()
    {
        // Resetting here makes the next enable show the loading indicator until a fresh room list
        // arrives.
        pingRecieved = false;
        gameLobbyList.emptyGamesStatus.gameObject.SetActive(false);
        gameLobbyList.loadingGamesListIndicator.gameObject.SetActive(true);
        // Null checks guard against the manager or handler already being destroyed while this
        // object is being disabled.
        if (AMQPConnectionManager.Instance != null)
        {
            AMQPConnectionManager.Instance.Connected -= Connected;
        }
        // Removing a handler that was never added, as for users without full registration, is a
        // no-op for C# delegates.
        gameLobbyList.tabsController.tabSelected -= TabSelected;
        if (lobbyMessageHandler != null)
        {
            lobbyMessageHandler.gamesListUpdated -= GamesListUpdated;
        }
        ClearRoomList();
    }

    private void Connected()
    {
        Debug.Log("Connected");
        // The subscription button appears only on mobile, on tab 1 and while connected.
        gameLobbyList.subscribtionButton.SetActive(DeviceInfo.IsMobilePlatform && gameLobbyList.tabsController.selectedIndex == 1 && AMQPConnectionManager.Instance.IsConnected);
        gameLobbyList.filterButton.SetActive(true);
        gameLobbyList.SetObjectsVisibility(true);
    }

    /// <summary>
    /// Rebuilds the visible list from a full game list. Each game is kept if its currency matches
    /// the tab and, for diamonds with the filter enabled, it passes every filter test. Survivors
    /// are split into waiting and other games, each part is sorted by id, and the result is passed
    /// to ShowGames.
    /// </summary>
    private void GamesListUpdated(List<SBLobbyGame> games)
    {
        gameLobbyList.subscribtionButton.SetActive(DeviceInfo.IsMobilePlatform && gameLobbyList.tabsController.selectedIndex == 1 && AMQPConnectionManager.Instance.IsConnected);
        gameLobbyList.filterButton.SetActive(gameLobbyList.tabsController.selectedIndex == 1 && AMQPConnectionManager.Instance.IsConnected);

        // Tab 0 means gold, and any other index means diamonds.
        int selectedCurrency = gameLobbyList.tabsController.selectedIndex == 0 ? GameCurrencyCode.GOLD : GameCurrencyCode.DIAMONDS;
        GamesFilterData gamesFilterData = GamesFilter.GetGamesFilter();
        // The filter indicator follows the filter's Enabled flag even on the gold tab, where the
        // filter is not applied.
        gameLobbyList.filterIsEnabled.SetActive(gamesFilterData.Enabled);

        List<SBLobbyGame> filteredGames = new List<SBLobbyGame>();
        foreach (SBLobbyGame lgame in games)
        {
            int currency = lgame.currency;

            bool accepted = selectedCurrency == currency;

            if (accepted)
            {
                if (selectedCurrency == GameCurrencyCode.DIAMONDS && gamesFilterData.Enabled)
                {
                    // Any state other than the two opponent-waiting states counts as in process
                    // for the filter.
                    bool inProcess = lgame.gameState != "OpponentWaiting" && lgame.gameState != "OpponentConfirmation";
                    // The cast drops the fraction, so a start rate of 2.9 compares as 2 and fails
                    // a MinRate of 3.
                    int rate = (int)lgame.startRate;
                    bool doubling = lgame.maxRateFactor > 1;
                    int maxRateFactor = lgame.maxRateFactor;

                    // A game passes if its kind matches a ticked option. With both Doubling and
                    // NoDoubling off, every diamonds game is rejected.
                    bool doubleType = (doubling && gamesFilterData.Doubling) || ((!doubling) && gamesFilterData.NoDoubling);

                    bool processType = (inProcess && gamesFilterData.InProcess) || ((!inProcess) && gamesFilterData.Waiting);

                    // A MinRate or MaxRate of 0 means that bound is not checked. For example, with
                    // MinRate 0 and MaxRate 10, a rate of 15 is rejected, while with MaxRate 0 any
                    // rate not below MinRate passes.
                    if (gamesFilterData.MinRate > 0 && rate < gamesFilterData.MinRate ||
                   (gamesFilterData.MaxRate > 0 && rate > gamesFilterData.MaxRate) ||
                   !doubleType || !processType)
                    {
                        UnityEngine.Debug.Log("1");
                        accepted = false;
                    }

                    // These checks apply only to doubling games (maxRateFactor above 1). Both
                    // factor bounds are inclusive and have no zero-means-unbounded rule: with
                    // MinProschet 2 and MaxProschet 8, a factor of 8 passes and 16 fails.
                    if (accepted && doubling)
                    {
                        bool beaverType = (lgame.beaverRule && gamesFilterData.BeaverOn) || ((!lgame.beaverRule) && gamesFilterData.BeaverOff);

                        if (gamesFilterData.MinProschet > maxRateFactor || gamesFilterData.MaxProschet < maxRateFactor ||
                           !beaverType)
                        {
                            accepted = false;
                        }
                    }
                }
                if (accepted)
                {
                    filteredGames.Add(lgame);
                }
            }
        }

        List<SBLobbyGame> waitingTable = new List<SBLobbyGame>();
        List<SBLobbyGame> inProcessTable = new List<SBLobbyGame>();

        foreach (SBLobbyGame lgame in filteredGames)
        {
            // Only "OpponentWaiting" goes to the first group, so "OpponentConfirmation" games land
            // among in-process games here even though the filter counted them as waiting.
            if (lgame.gameState == "OpponentWaiting")
            {
                waitingTable.Add(lgame);
            }
            else
            {
                inProcessTable.Add(lgame);
            }
        }

        // Within each group, games are ordered by ascending game_id.
        waitingTable.Sort((g1, g2) =>
        {
            return g1.game_id.CompareTo(g2.game_id);
        });

        inProcessTable.Sort((g1, g2) =>
        {
            return g1.game_id.CompareTo(g2.game_id);
        });

        List<SBLobbyGame> orderedList = new List<SBLobbyGame>();
        // Waiting games are listed before all others.
        orderedList.AddRange(waitingTable);
        orderedList.AddRange(inProcessTable);

        ShowGames(orderedList);
    }

    private void Disconnected()
    {
        Debug.Log("Disconnected");
        gameLobbyList.filterButton.SetActive(false);
        gameLobbyList.subscribtionButton.SetActive(false);
        gameLobbyList.SetObjectsVisibility(false);
        ClearRoomList();
    }

    /// <summary>
    /// Every call destroys the current items and instantiates the whole list again.
    /// </summary>
    private void ShowGames(List<SBLobbyGame> games)
    {
        ClearRoomList();
        foreach (var gameData in games)
        {
            // A game that already has a join participant gets the in-process prefab and the
            // spectator entry callback; the rest get the normal join callback.
            var gameInProcess = gameData.GetJoinParticipant() != null;
            var gameObject = Instantiate(gameInProcess ? roomListGameInProcessPrefab : roomListItemPrefab, gameLobbyList.roomListParent);
            var item = gameObject.GetComponent<ShortBackgammonListItem>();
            // An instantiated prefab without a ShortBackgammonListItem is left in the list without
            // a callback.
            if (item != null)
            {
                if (gameInProcess)
                {
                    item.Setup(gameData, EnterAsSpectator);
                }
                else
                {
                    item.Setup(gameData, Enter);
                }
                // New items take the current lock state, so a list redrawn during a pending join
                // stays locked.
                item.GetComponentInChildren<Button>().interactable = roomInteractable;
            }
        }
        // The empty label needs both zero games and a server answer. The loading indicator is
        // hidden once either a server answer has come or at least one game is shown; with zero
        // games and no answer yet it stays on.
        gameLobbyList.emptyGamesStatus.gameObject.SetActive(games.Count == 0 && pingRecieved);
        if (pingRecieved || games.Count != 0)
        {
            gameLobbyList.loadingGamesListIndicator.gameObject.SetActive(false);
        }
    }

    private void Enter(SBLobbyGame gameData)
    {
        // A game whose match data has maxPoints above 0 is offered as a match; otherwise it is
        // offered as a single party.
        string enterType = gameData.matchData != null && gameData.matchData.maxPoints > 0 ? LocalizationManager.LangDictionary["Clubs.StartMatch"] + "?" : LocalizationManager.LangDictionary["Clubs.StartParty"] + "?";

        PopupsController.GetPopup<ConfirmDialog>().ShowDialog(LocalizationManager.LangDictionary["Clubs.GameEntry2"], enterType, () =>
        {
            // Match points are stored before the join is sent, with 0 when there is no match data.
            GameUtil.SetLBMatchPoints(gameData.matchData != null ? gameData.matchData.maxPoints : 0);
            // All buttons stay locked until a result arrives. On most failures the handler calls
            // EnterError to unlock them.
            SetRoomsInteractable(false);
            UnityEngine.Object.FindObjectOfType<LongBackgammonLobbyMessageHandler>().JoinGame(gameData.game_id, UnityEngine.Object.FindObjectOfType<ClubController>().ClubId, gameData.currency);
        });
    }

    /// <summary>
    /// Private games cannot be watched and only produce an info popup, although match points are
    /// still stored first.
    /// </summary>
    private void EnterAsSpectator(SBLobbyGame gameData)
    {
        GameUtil.SetLBMatchPoints(gameData.matchData != null ? gameData.matchData.maxPoints : 0);
        if (gameData.privateGame)
        {
            PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Clubs.LoginFailed"], LocalizationManager.LangDictionary["Clubs.PrivateRoom"]);
        }
        else
        {
            PopupsController.GetPopup<ConfirmDialog>().ShowDialog(LocalizationManager.LangDictionary["Clubs.GameEntry2"], LocalizationManager.LangDictionary["Clubs.EnterAsObserver"] + "?", () =>
            {
                SetRoomsInteractable(false);
                UnityEngine.Object.FindObjectOfType<LongBackgammonLobbyMessageHandler>().JoinGameAsSpectator(gameData.game_id, gameData.currency);
            });
        }
    }

    /// <summary>
    /// Called by the lobby handler when a join fails with any code other than under construction.
    /// </summary>
    public void EnterError()
    {
        SetRoomsInteractable(true);
    }

    private void SetRoomsInteractable(bool value)
    {
        roomInteractable = value;
        foreach (var room in gameLobbyList.roomListParent.GetComponentsInChildren<ShortBackgammonListItem>())
        {
            room.GetComponentInChildren<Button>().interactable = value;
        }
    }

    /// <summary>
    /// The index is ignored because GamesListUpdated reads the selected tab itself.
    /// </summary>
    private void TabSelected(int index)
    {
        GamesListUpdated(lobbyMessageHandler.cachedGames);
    }

    /// <summary>
    /// Children are collected first because DestroyImmediate removes each child at once, which
    /// would shift indices in a loop over childCount.
    /// </summary>
    private void ClearRoomList()
    {
        var childrenToRemove = new List<GameObject>();
        for (int i = 0; i < gameLobbyList.roomListParent.childCount; i++)
        {
            childrenToRemove.Add(gameLobbyList.roomListParent.GetChild(i).gameObject);
        }
        for (int i = 0; i < childrenToRemove.Count; i++)
        {
            DestroyImmediate(childrenToRemove[i].gameObject);
        }
    }

    /// <summary>
    /// Public redraw from the handler's cache for callers outside this class.
    /// </summary>
    public void UpdateRooms()
    {
        GamesListUpdated(lobbyMessageHandler.cachedGames);
    }

    protected override void Ping()
    {
        // The handler itself also skips the ping when disconnected or after an under-construction
        // message.
        if (lobbyMessageHandler != null)
        {
            lobbyMessageHandler.SendLobbyPing();
        }
    }
}
}
