/*
 * Lobby list of open games for one club, fed by a lobby message handler over an AMQP connection.
 * On enable it clears the rows, hooks connection, tab and list-update events, and redraws from the
 * handler's cached games. Each redraw keeps only games in the selected tab's currency. It puts
 * waiting games first, each group ordered by game id, then rebuilds the rows. Joining asks for
 * confirmation and locks every row until EnterError unlocks them. On disable it unhooks the events
 * and resets the loading and empty indicators.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RabbitMQ.Client;
using RabbitMQ.Client.Exceptions;

namespace HighLowGame
{
    public class RalvevexGamesList : GamesList
    {
        /// <summary>
        /// Row prefab used for games that have no opponent yet.
        /// </summary>
        public GameObject roomListItemPrefab;

        /// <summary>
        /// Row prefab used when the game already has an opponent participant.
        /// </summary>
        public GameObject roomListGameInProcessPrefab;

        /// <summary>
        /// Until this is true, an empty list keeps the loading indicator up rather than showing the
        /// empty status; it is cleared on disable.
        /// </summary>
        public bool pingRecieved = false;
        RalvevexLobbyMessagesHandler _ralvevexLobbyMessagesHandler;

        /// <summary>
        /// Remembered so rows built after a join request start out locked too.
        /// </summary>
        bool roomInteractable = true;

        /// <summary>
        /// The list is cleared and rooms re-enabled before the connection state is applied. A
        /// RalvevexLobbyMessagesHandler must exist, since it is used without a null check below.
        /// </summary>
        public void OnEnable()
        {
            enabled = true;
            ClearRoomList();
            _ralvevexLobbyMessagesHandler = FindObjectOfType<RalvevexLobbyMessagesHandler>();
            SetRoomsInteractable(true);
            // Only Connected is subscribed; the disconnected view is applied here directly when
            // there is no connection.
            AMQPConnectionManager.Instance.Connected += Connected;
            if (!AMQPConnectionManager.Instance.IsConnected)
            {
                Disconnected();
            }
            else
            {
                Connected();
                GamesListUpdated(_ralvevexLobbyMessagesHandler.cachedGames);
            }

            // Users without full registration get no tabs, and the index is forced to 0, which
            // selects currency 2 in GamesListUpdated.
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

            _ralvevexLobbyMessagesHandler.gamesListUpdated += GamesListUpdated;
        }

        private void TabSelected(int index)
        {
            GamesListUpdated(_ralvevexLobbyMessagesHandler.cachedGames);
        }

        /// <summary>
        /// Sends a lobby ping only once the handler has been found in OnEnable.
        /// </summary>
        protected override void Ping()
        {
            if(_ralvevexLobbyMessagesHandler != null)
                _ralvevexLobbyMessagesHandler.SendLobbyPing();
        }

        /// <summary>
        /// Resets the indicators so the next enable starts in the loading state with no empty
        /// message.
        /// </summary>
        private void OnDisable()
        {
            pingRecieved = false;
            gameLobbyList.emptyGamesStatus.gameObject.SetActive(false);
            gameLobbyList.loadingGamesListIndicator.gameObject.SetActive(true);
            if (AMQPConnectionManager.Instance != null)
            {
                AMQPConnectionManager.Instance.Connected -= Connected;
            }
            if (_ralvevexLobbyMessagesHandler != null)
                _ralvevexLobbyMessagesHandler.gamesListUpdated -= GamesListUpdated;

            gameLobbyList.tabsController.tabSelected -= TabSelected;

            ClearRoomList();
        }

        private void Connected()
        {

            Debug.Log("Connected");
            // The subscription button appears only on mobile, on tab 1, while connected.
            gameLobbyList.subscribtionButton.SetActive(DeviceInfo.IsMobilePlatform && gameLobbyList.tabsController.selectedIndex == 1 && AMQPConnectionManager.Instance.IsConnected);
            gameLobbyList.filterButton.SetActive(false);
            gameLobbyList.SetObjectsVisibility(true);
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
        /// Tab 0 shows currency 2 and tab 1 currency 1. The stored filter only toggles its marker
        /// here and removes no games. For example, on tab 0 with currency-2 games 7 waiting, 3
        /// playing and 5 waiting, the order is 5, 7, 3.
        /// </summary>
        private void GamesListUpdated(List<Game> games)
        {
            gameLobbyList.subscribtionButton.SetActive(DeviceInfo.IsMobilePlatform && gameLobbyList.tabsController.selectedIndex == 1 && AMQPConnectionManager.Instance.IsConnected);

            GamesFilterData filterOptions = GamesFilter.GetGamesFilter();
            gameLobbyList.filterIsEnabled.SetActive(filterOptions.Enabled);
            int currency = gameLobbyList.tabsController.selectedIndex == 0 ? 2 : 1;

            List<Game> gamesWithEmptyOpponent = new List<Game>();
            List<Game> others = new List<Game>();
            foreach (Game game in games) {
                if (game.currency == currency) {
                    if (game.gameState == GameState.OpponentWaiting) {
                        gamesWithEmptyOpponent.Add(game);
                    } else {
                        others.Add(game);
                    }
                }
            }

            gamesWithEmptyOpponent.Sort(delegate (Game g1, Game g2) { return g1.game_id.CompareTo(g2.game_id); });
            others.Sort(delegate (Game g1, Game g2) { return g1.game_id.CompareTo(g2.game_id); });

            List<Game> sortedGames = new List<Game>();
            sortedGames.AddRange(gamesWithEmptyOpponent);
            sortedGames.AddRange(others);

            // ShowGames clears the old rows first, so every update redraws from scratch.
            ShowGames(sortedGames);
        }

        void ShowGames(List<Game> games)
        {
            ClearRoomList();
            foreach (Game game in games)
            {
                // Games with an opponent use the in-process prefab. A row without
                // RalvevexGamesListItem is still created but left unset.
                var listItem = Instantiate(game.GetOpponentParticipant() != null? 
                    roomListGameInProcessPrefab : roomListItemPrefab, gameLobbyList.roomListParent)
                    .GetComponent<RalvevexGamesListItem>();
                if (listItem != null)
                {
                    listItem.Setup(game, Enter);
                    listItem.GetComponentInChildren<Button>().interactable = roomInteractable;
                }
            }

            // The empty status needs both zero games and a received ping; the loader hides once
            // either a ping arrived or some game exists.
            gameLobbyList.emptyGamesStatus.gameObject.SetActive(games.Count == 0 && pingRecieved);
            if (pingRecieved || games.Count != 0)
                gameLobbyList.loadingGamesListIndicator.gameObject.SetActive(false);
        }

        /// <summary>
        /// Runs only after the user confirms; rows stay locked until EnterError is called.
        /// </summary>
        void Enter(Game gameData)
        {
            PopupsController.GetPopup<ConfirmDialog>().ShowDialog(LocalizationManager.LangDictionary["Clubs.GameEntry2"], LocalizationManager.LangDictionary["Clubs.StartParty"] + "?", () =>
            {
                SetRoomsInteractable(false);
                // Needs a RalvevexLobbyMessagesHandler and a ClubController in the scene, since
                // neither lookup is null-checked.
                FindObjectOfType<RalvevexLobbyMessagesHandler>().JoinGame(gameData.game_id, FindObjectOfType<ClubController>().ClubId, gameData.currency);
            });
        }

        public void EnterError()
        {
            SetRoomsInteractable(true);
        }

        /// <summary>
        /// Children are collected before destroying, so removal cannot shift the indices still
        /// being read. DestroyImmediate removes them at once, so rows added right after are not
        /// mixed with old ones.
        /// </summary>
        private void ClearRoomList()
        {
            List<GameObject> children = new List<GameObject>();
            for (int i = 0; i < gameLobbyList.roomListParent.childCount; i++)
            {
                children.Add(gameLobbyList.roomListParent.GetChild(i).gameObject);
            }

            for (int i = 0; i < children.Count; i++)
            {
                DestroyImmediate(children[i].gameObject);
            }
        }

        /// <summary>
        /// Applies the lock to rows already shown and stores it for rows made later.
        /// </summary>
        private void SetRoomsInteractable(bool value)
        {
            roomInteractable = value;

            var items = gameLobbyList.roomListParent.GetComponentsInChildren<RalvevexGamesListItem>();
            foreach (RalvevexGamesListItem item in items) {
                item.GetComponentInChildren<Button>().interactable = value;
            }
        }

        public void UpdateRooms()
        {
        }
    }
}
