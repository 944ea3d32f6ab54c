/*
 * Keeps a Unity lobby list of short-backgammon games in step with the connection manager and the
 * lobby message handler. Each received game list is filtered by the selected tab's currency and,
 * on the diamonds tab, by the saved filter settings. The list items under roomListParent are then
 * rebuilt from the result. Enabling the component subscribes to events and draws from the
 * handler's cached games, and disabling unsubscribes and clears the list. Join and spectate clicks
 * go through confirm dialogs, lock every item button through roomInteractable and call the
 * handler, and EnterError unlocks them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ShortBackgammon
{
    public class ShortBackgammonGamesList : GamesList
    {
        /// <summary>
        /// Remembered so that items created later by ShowGames get the same button state that
        /// SetRoomsInteractable gave the existing ones.
        /// </summary>
        private bool roomInteractable = true; 
        public GameObject roomListItemPrefab, roomListGameInProcessPrefab;

        /// <summary>
        /// Reset to false in OnDisable. For an empty list, ShowGames shows the empty status and
        /// hides the loading indicator only once this is true.
        /// </summary>
        public bool pingRecieved;
        private ShortBackgammonLobbyMessageHandler lobbyMessageHandler;

        private void Awake()
        {
            // Awake runs before OnEnable on the same object, so this is set in time. OnEnable
            // dereferences it without a null check, so a handler must exist in the scene.
            lobbyMessageHandler = FindObjectOfType<ShortBackgammonLobbyMessageHandler>();
        }
        
        public void OnEnable()
        {
            // Drops leftover items and lifts any join lock left by an Enter that never got an
            // EnterError.
            ClearRoomList();
            SetRoomsInteractable(true);

            AMQPConnectionManager.Instance.Connected += Connected;
            // When offline, Disconnected hides the controls. The Connected subscription above
            // restores them later, but the games themselves arrive through gamesListUpdated.
            if (!AMQPConnectionManager.Instance.IsConnected)
            {
                Disconnected();
            }
            else
            {
                Connected();
                // Draws the cached games at once, so the list is not blank until the next update.
                GamesListUpdated(lobbyMessageHandler.cachedGames);
            }


            // Only fully registered users get tabs. Everyone else is forced to tab 0, which
            // GamesListUpdated maps to gold.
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


            // OnDisable removes tabSelected even when it was never added, which C# event removal
            // ignores.
            lobbyMessageHandler.gamesListUpdated += GamesListUpdated;
        }

        private void OnDisable()
        {
	        // Puts the view back into its loading state, so the next enable shows the indicator
	        // until a ping or a game arrives.
	        pingRecieved = false;
	        gameLobbyList.emptyGamesStatus.gameObject.SetActive(false);
	        gameLobbyList.loadingGamesListIndicator.gameObject.SetActive(true);

            // Null checks allow teardown after the manager or handler has already been destroyed.
            if (AMQPConnectionManager.Instance != null)
            {
                AMQPConnectionManager.Instance.Connected -= Connected;
            }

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
            
            // The subscription button needs all three conditions together: a mobile platform, tab
            // 1 and a live connection.
            gameLobbyList.subscribtionButton.SetActive(DeviceInfo.IsMobilePlatform && gameLobbyList.tabsController.selectedIndex == 1 && AMQPConnectionManager.Instance.IsConnected);
            gameLobbyList.filterButton.SetActive(true);
            gameLobbyList.SetObjectsVisibility(true);
        }

        private void GamesListUpdated(List<SBLobbyGame> games)
        {
            gameLobbyList.subscribtionButton.SetActive(DeviceInfo.IsMobilePlatform && gameLobbyList.tabsController.selectedIndex == 1 && AMQPConnectionManager.Instance.IsConnected);
            // The filter button appears only on tab 1 while connected, because only diamond games
            // are filtered.
            gameLobbyList.filterButton.SetActive(gameLobbyList.tabsController.selectedIndex == 1 && AMQPConnectionManager.Instance.IsConnected);


            // Tab 0 means GOLD; any other index means DIAMONDS.
            var currency = gameLobbyList.tabsController.selectedIndex == 0 ? GameCurrencyCode.GOLD : GameCurrencyCode.DIAMONDS;
            var filterData = ShortBackgammonGamesFilter.GetGamesFilter();
            gameLobbyList.filterIsEnabled.SetActive(filterData.Enabled);
            
            var filteredGames = new List<SBLobbyGame>();
            foreach (var game in games)
            {
                // Games in the other currency are always dropped. Gold games skip the filter
                // settings entirely.
                var gameIsVisible = currency == game.currency;
                
                if (gameIsVisible)
                {
                    if (currency == GameCurrencyCode.DIAMONDS && filterData.Enabled)
                    {
                        // Any state other than the two waiting states counts as in process.
                        var inProcess = game.gameState != "OpponentWaiting" && game.gameState != "OpponentConfirmation";
                        var rate = (int) game.startRate;
                        var doubling = game.maxRateFactor > 1;
                        var maxRateFactor = game.maxRateFactor;
                        var isMatch = game.matchData != null && game.matchData.maxPoints != 0;
                        
                        // Each flag pair works as inclusion toggles, and a game passes only if its
                        // own category's flag is set. For example, with both Doubling and
                        // NoDoubling off, every diamond game is hidden.
                        var generalFiltersConform = (((doubling && filterData.Doubling) || (!doubling && filterData.NoDoubling))
                                                    && ((inProcess && filterData.InProcess) || (!inProcess && filterData.Waiting)));

                        // A MinRate or MaxRate of 0 or less means no bound on that side. With
                        // MinRate 100 and MaxRate 0, a rate of 50 is hidden and a rate of 500 is
                        // shown.
                        if (
                            (filterData.MinRate > 0 && rate < filterData.MinRate) || 
                            (filterData.MaxRate > 0 && rate > filterData.MaxRate) ||
                            !generalFiltersConform)
                        {
                            gameIsVisible = false;
                        }

                        // For doubling games that are not matches, maxRateFactor must lie within
                        // MinProschet..MaxProschet inclusive, and the Jacoby and beaver flags work
                        // as pairs. With a range of 2..8, a factor of 16 is hidden.
                        if (gameIsVisible && doubling && !isMatch)
                        {
                            var jacobyOk = (game.jacobyRule && filterData.JacobyRuleOn) || (!game.jacobyRule && filterData.JacobyRuleOff);
                            var beaverOk = (game.beaverRule && filterData.BeaverOn) || (!game.beaverRule && filterData.BeaverOff);

                            if (filterData.MinProschet > maxRateFactor || filterData.MaxProschet < maxRateFactor || !jacobyOk || !beaverOk)
                            {
                                gameIsVisible = false;
                            }
                        }

                        // This check can only hide a game, never bring one back.
                        if (isMatch)
                        {
                            if (!filterData.ShowMatches || 
                                (game.matchData.maxPoints < filterData.PointsCountMin || game.matchData.maxPoints > filterData.PointsCountMax))
                            {
                                gameIsVisible = false;
                            }
                        }
                    }

                    if (gameIsVisible)
                    {
                        filteredGames.Add(game);
                    }
                }
            }

            // Waiting games come first, and each group is ordered by ascending game_id.
            var opponentWaitingGames = new List<SBLobbyGame>();
            var otherGames = new List<SBLobbyGame>();

            foreach (var game in filteredGames)
            {
                if (game.gameState == "OpponentWaiting")
                {
                    opponentWaitingGames.Add(game);
                }
                else
                {
                    otherGames.Add(game);
                }
            }
            
            opponentWaitingGames.Sort((g1, g2) => g1.game_id.CompareTo(g2.game_id));
            otherGames.Sort((g1, g2) => g1.game_id.CompareTo(g2.game_id));

            var resultList = new List<SBLobbyGame>();
            resultList.AddRange(opponentWaitingGames);
            resultList.AddRange(otherGames);
            ShowGames(resultList);
        }

        private void Disconnected()
        {
            Debug.Log("Disconnected");
            gameLobbyList.filterButton.SetActive(false);
            gameLobbyList.subscribtionButton.SetActive(false);
            gameLobbyList.SetObjectsVisibility(false);
            ClearRoomList();
        }

        private void ShowGames(List<SBLobbyGame> games)
        {
            // The list is rebuilt from scratch on every call, so items never accumulate.
            ClearRoomList();

            foreach (var game in games)
            {
                Debug.Log("Show game: " + game.game_id);
                
                var secondPlayer = game.GetJoinParticipant();
                
                
                // A game that already has a join participant uses the in-process prefab and the
                // spectator action. Every other game uses the join prefab and Enter.
                var listItem = Instantiate(secondPlayer != null ? roomListGameInProcessPrefab : roomListItemPrefab, gameLobbyList.roomListParent).GetComponent<ShortBackgammonListItem>();
                if (listItem != null)
                {
                    if (secondPlayer != null)
                    {
                        listItem.Setup(game, EnterAsSpectator);
                    }
                    else
                    {
                        listItem.Setup(game, Enter);
                    }

                    listItem.GetComponentInChildren<Button>().interactable = roomInteractable;
                }
            }
            
            // The loading indicator is only ever hidden here. OnDisable is what shows it again.
            gameLobbyList.emptyGamesStatus.gameObject.SetActive(games.Count == 0 && pingRecieved);
            
            if (pingRecieved || games.Count != 0) 
            {
                gameLobbyList.loadingGamesListIndicator.gameObject.SetActive(false);
            }
        }

        private void Enter(SBLobbyGame gameData)
        {
            // A maxPoints above 0 turns the prompt into a match prompt.
            var text = gameData.matchData != null && gameData.matchData.maxPoints > 0 ? LocalizationManager.LangDictionary["Clubs.StartMatch"] + "?" : LocalizationManager.LangDictionary["Clubs.StartParty"] + "?";

            PopupsController.GetPopup<ConfirmDialog>().ShowDialog(LocalizationManager.LangDictionary["Clubs.GameEntry2"], text, () =>
            {
                // The match points are stored before joining, with 0 for a game that is not a
                // match.
                GameUtil.SetSBMatchPoints(gameData.matchData != null ? gameData.matchData.maxPoints : 0);
                // The buttons stay locked until EnterError or the next OnEnable.
                SetRoomsInteractable(false);
                FindObjectOfType<ShortBackgammonLobbyMessageHandler>().JoinGame(gameData.game_id, FindObjectOfType<ClubController>().ClubId, gameData.currency);
            });
        }
        
        private void EnterAsSpectator(SBLobbyGame gameData)
        {
            // This runs before the private check, so a rejected private game still sets the
            // points.
            GameUtil.SetSBMatchPoints(gameData.matchData != null ? gameData.matchData.maxPoints : 0);
            

            if (gameData.privateGame)
            {
                PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Clubs.LoginFailed"], LocalizationManager.LangDictionary["Clubs.PrivateRoom"]);
                return;
            }
        
            
            PopupsController.GetPopup<ConfirmDialog>().ShowDialog(LocalizationManager.LangDictionary["Clubs.GameEntry2"],
                $"{LocalizationManager.LangDictionary["Clubs.EnterAsObserver"]}?", () =>
                {
                    SetRoomsInteractable(false);
                    FindObjectOfType<ShortBackgammonLobbyMessageHandler>().JoinGameAsSpectator(gameData.game_id, gameData.currency);
                });
        }
        
        public void EnterError()
        {
            SetRoomsInteractable(true);
        }

        private void SetRoomsInteractable(bool value)
        {
            roomInteractable = value;
            // Updates only the items that exist now. Items created later read roomInteractable
            // instead.
            foreach (var listItem in gameLobbyList.roomListParent.GetComponentsInChildren<ShortBackgammonListItem>())
            {
                listItem.GetComponentInChildren<Button>().interactable = value;
            }
        }

        private void TabSelected(int index)
        {
            // Filters the cached list again under the new tab's currency, with no network request.
            GamesListUpdated(lobbyMessageHandler.cachedGames);
        }

        private void ClearRoomList()
        {
            // Children are collected first, because destroying while indexing by childCount would
            // shift the indices. DestroyImmediate removes them before ShowGames adds new items in
            // the same frame.
            var children = new List<GameObject>();

            for (int i = 0; i < gameLobbyList.roomListParent.childCount; i++)
            {
                children.Add(gameLobbyList.roomListParent.GetChild(i).gameObject);
            }

            for (int i = 0; i < children.Count; i++)
            {
                DestroyImmediate(children[i].gameObject);
            }
        }

        public void UpdateRooms()
        {
            // Public entry point that filters the cache again, for example after the filter
            // settings change.
            GamesListUpdated(lobbyMessageHandler.cachedGames);
        }

        protected override void Ping()
        {
            // Does nothing until Awake has found a handler.
            if (lobbyMessageHandler != null)
            {
                lobbyMessageHandler.SendLobbyPing();
            }
        }
    }
}
