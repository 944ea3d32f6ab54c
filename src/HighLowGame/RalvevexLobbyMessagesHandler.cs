/*
 * Runs the Ralvevex lobby over AMQP. It publishes create, join and ping requests to the ralvevex
 * incoming queue. The replies come back through AMQPMessagesMainHandler to the attributed methods
 * here, matched by action id. Ping and update replies keep a cache of joinable games and pass it
 * to gamesListUpdated. A successful create or join saves the game id under "lastHighLowGameId" and
 * loads HighLowGameScene. Failures show an InfoPopup, and some codes quit the app or return to the
 * menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace HighLowGame
{
    public class RalvevexLobbyMessagesHandler : MonoBehaviour, IAMQPMessageHandler
    {
        /// <summary>
        /// Receives the cachedGames list itself, not a copy, so later cache changes are visible
        /// through the same reference.
        /// </summary>
        public Action<List<Game>> gamesListUpdated;

        /// <summary>
        /// Holds visible games not in status 1 or 2, at most one per game_id. A ping reply rebuilds
        /// it from empty, while an update reply changes it in place.
        /// </summary>
        public List<Game> cachedGames = new List<Game>();

        /// <summary>
        /// Set by UnderConstructionMessageRacieved. Once true, SendLobbyPing publishes nothing, and
        /// nothing in this class sets it back.
        /// </summary>
        public bool routerUnderConstruction;

        /// <summary>
        /// Registers under RALVEVEX, so only messages with that game type and action ids outside
        /// 2000 to 2999 reach this handler. AMQPConnectionManager.Instance must exist by Start.
        /// </summary>
        private void Start()
        {
            AMQPConnectionManager.Instance.AmqpMessagesMainHandler.RegisterEventsHandler(this, Constants.GameTypes.RALVEVEX);
        }

        private void OnDestroy()
        {
            // Skips unregistering when no manager instance is left at destroy time.
            if (AMQPConnectionManager.Instance != null)
            {
                AMQPConnectionManager.Instance.AmqpMessagesMainHandler.UnregisterEventsHander(this);
            }
        }

        /// <summary>
        /// Sends nothing and only logs when not connected. rate goes into the bank field. The
        /// last-game currency is stored and the timer tournament data cleared before publishing.
        /// The reply comes to NewGameCreated.
        /// </summary>
        public void CreateGame(float rate, int movesCount, int currencyCode)
        {
            if (!AMQPConnectionManager.Instance.IsConnected)
            {
                Debug.Log("NOT CONNECTED");
                return;
            }

            var gameCreateMessage = new CreateGameMessageData();
            gameCreateMessage.user_hash = GameController.user_hash;
            gameCreateMessage.action_id = AMQPMessagesCodes.NEW_GAME;
            gameCreateMessage.currencyCode = currencyCode;
            gameCreateMessage.user_id = UserDataManager.Instance.id;
            // A ClubController must be present in the scene, or this dereference throws.
            gameCreateMessage.club_id = FindObjectOfType<ClubController>().ClubId;
            gameCreateMessage.nickname = UserDataManager.Instance.userName;
            gameCreateMessage.avatar = UserDataManager.Instance.avatar;
            gameCreateMessage.bank = rate;
            gameCreateMessage.movesCount = movesCount;

            GameUtil.SetLastGameCurrency(currencyCode);
            GameUtil.SetTimerTournamentData("");

            string jsonMsg = JsonUtility.ToJson(gameCreateMessage);
            AMQPConnectionManager.Instance.Publish(AMQPConnectionManager.ralvevexIncomingQueue, jsonMsg);
        }

        /// <summary>
        /// Re-enables the create button before looking at the result, so it is usable again
        /// whatever the outcome. A success with the new id in content loads the game scene.
        /// UNDER_CONSTRUCTION quits the app once the popup closes. GAME_IS_RESUMED offers to rejoin
        /// an existing game. Any other failure shows an error and hides the loading overlay.
        /// </summary>
        [AMQPMessageHandler(MessageID = AMQPMessagesCodes.NEW_GAME)]
        public void NewGameCreated(string json)
        {
            GamesLobbyList gamesLobby = FindObjectOfType<GamesLobbyList>();

            if(gamesLobby != null)
            {
                gamesLobby.createGameButton.interactable = true;
            }

            NewGameDataMessage message = JsonUtility.FromJson<NewGameDataMessage>(json);
            Debug.Log("New game created. Game Id: " + message.content);
            if (message.success)
            {
                FindObjectOfType<MainMenuController>().loadingOverlay.Show(LocalizationManager.LangDictionary["GameCreation"] + "...");
                // The id is saved before the scene load so it survives the scene change.
                PlayerPrefs.SetString("lastHighLowGameId", message.content.ToString());
                PlayerPrefs.Save();
                SceneManager.LoadScene("HighLowGameScene");
            }
            else
            {
                if(message.code == ResponseCodes.UNDER_CONSTRUCTION)
                {
                    PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"],
                        LocalizationManager.LangDictionary["ResponseCodes.UNDER_CONSTRUCTION"] + message.content, () =>
                        {
                            Application.Quit();
                        });
                } else
                {
                    if(message.code == AMQPMessagesCodes.GAME_IS_RESUMED)
                    {
                        // The same JSON is parsed again because a resume reply carries an object
                        // in content, giving game_id, currency and club_id.
                        ResumeMessageData resumeData = JsonUtility.FromJson<ResumeMessageData>(json);
                        GameUtil.SetLastGameCurrency(resumeData.content.currency);
                        GameUtil.SetLastClubId(resumeData.content.club_id);
                        
                        PlayerPrefs.SetString("lastHighLowGameId", resumeData.content.game_id.ToString());
                        PlayerPrefs.Save();

                        // The scene loads only if the user confirms the JoinGamePopup. The stored
                        // id, currency and club are already saved either way.
                        PopupsController.GetPopup<JoinGamePopup>().ShowDialog(resumeData.content.game_id.ToString(), delegate
                        {
                            FindObjectOfType<MainMenuController>().loadingOverlay.Show(LocalizationManager.LangDictionary["GameCreation"] + "...");
                            SceneManager.LoadScene("HighLowGameScene");
                        });
                    } else
                    {
                        string error = "";
                        if (!message.success)
                        {
                            // A tournament that has not started yet reports its name, id and start
                            // time. The Unix start time is formatted as day:month:year
                            // -hour:minute. Every other failure code shows the no-funds text.
                            if(message.code == TournamentMessagesCodes.TOURNAMENT_IS_SOON)
                            {
                                error = LocalizationManager.LangDictionary["Tournament"] + ": " + message.tournament_name + "\nId: " + 
                                    message.tournament_id + "\n" + LocalizationManager.LangDictionary["StartTime2"] + ": " + 
                                    TournamentUtilit.ConvertUnixTime(message.tournament_start).ToString("dd:MM:yyyy -HH:mm");
                            } else
                            {
                                error = LocalizationManager.LangDictionary["ResponseCodes.NO_FUNDS"];
                            }
                        }
                        else
                        {
                            error = LocalizationManager.LangDictionary["ResponseCodes.NO_FUNDS"];
                        }
                        PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], error);
                        FindObjectOfType<MainMenuController>().loadingOverlay.Hide();
                    }

                }
            }
        }

        /// <summary>
        /// Asks the server for the full lobby list. The reply is handled by EnteredToLobby.
        /// </summary>
        public void SendLobbyPing()
        {
            if (routerUnderConstruction)
                return;

            if (!AMQPConnectionManager.Instance.IsConnected)
                return;

            var pingMessage = new BaseMessageData()
            {
                action_id = AMQPMessagesCodes.PING_LOBBY,
                user_hash = GameController.user_hash
            };

            string jsonMsg = JsonUtility.ToJson(pingMessage);
            AMQPConnectionManager.Instance.Publish(AMQPConnectionManager.ralvevexIncomingQueue, jsonMsg);
        }

        /// <summary>
        /// Clears the cache before checking success. A failed ping therefore leaves the cache empty
        /// and does not call gamesListUpdated.
        /// </summary>
        [AMQPMessageHandler(MessageID = AMQPMessagesCodes.PING_LOBBY)]
        public void EnteredToLobby(string json)
        {
            LobbyMessageData lobbyMessage = JsonUtility.FromJson<LobbyMessageData>(json);

            cachedGames.Clear();

            if (lobbyMessage.success)
            {
                OnRoomListUpdate(lobbyMessage.content);
            }
            else
            {
                if (lobbyMessage.code == ResponseCodes.UNDER_CONSTRUCTION)
                {
                    PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"],
                        LocalizationManager.LangDictionary["ResponseCodes.UNDER_CONSTRUCTION"] + JsonUtility.FromJson<GameMessageData>(json).content, () =>
                        {
                            Application.Quit();
                        });
                }
            }
        }

        /// <summary>
        /// The cache is not cleared, so the content acts as a change set applied to it. A null
        /// content becomes an empty array, so listeners are still notified and the ping flag still
        /// set.
        /// </summary>
        [AMQPMessageHandler(MessageID = AMQPMessagesCodes.UPDATE_LOBBY)]
        public void UpdateLobby(string json)
        {

            LobbyMessageData lobbyMessage = JsonUtility.FromJson<LobbyMessageData>(json);
            if(lobbyMessage.content == null)
            {
                lobbyMessage.content = new Game[0];
            }
            OnRoomListUpdate(lobbyMessage.content);
        }


        /// <summary>
        /// For each incoming game, removes any cached entry with the same id, then adds the new
        /// copy back only if it is visible and not in status 1 or 2. Games absent from the array
        /// stay cached. Example: with game 5 cached, receiving game 5 in status 1 removes it, and
        /// receiving game 7 in status 0 and visible appends it.
        /// </summary>
        public void OnRoomListUpdate(Game[] roomList)
        {
            RalvevexGamesList gamesList = FindObjectOfType<RalvevexGamesList>();
            if (gamesList != null)
            {
                // Marks the list as having received a reply.
                gamesList.pingRecieved = true;
            }

            if (roomList == null)
            {
                roomList = new Game[0];
            }

            foreach (var room in roomList)
            {
                Game cachedRoom = GetCachedRoom(room.game_id);
                bool isPlayingRoom = room.status == 1 || room.status == 2;
                if (isPlayingRoom)
                {
                    if (cachedRoom != null)
                    {
                        cachedGames.Remove(cachedRoom);
                    }
                    continue;
                }

                // Removing before adding means the newest copy replaces the old one. A game_id
                // repeated within one array ends up with only its last copy cached.
                if (cachedRoom != null)
                {
                    cachedGames.Remove(cachedRoom);
                }

                if (!room.visible)
                {
                    continue;
                }

                cachedGames.Add(room);
            }

            if (gamesListUpdated != null)
            {
                gamesListUpdated(cachedGames);
            }
        }

        /// <summary>
        /// Linear scan that returns the first cached game with the id, or null.
        /// </summary>
        private Game GetCachedRoom(long gameId)
        {
            foreach (var game in cachedGames)
            {
                if (game.game_id == gameId)
                    return game;
            }
            return null;
        }

        /// <summary>
        /// The game's currency is stored locally before publishing. The reply comes to
        /// JoinedIntoGame.
        /// </summary>
        public void JoinGame(long gameId, long clubId, int gameCurrency)
        {
            var joinMessage = new CreateGameMessageData();
            joinMessage.action_id = AMQPMessagesCodes.JOIN_GAME;
            joinMessage.game_id = gameId;
            joinMessage.nickname = UserDataManager.Instance.userName;
            joinMessage.avatar = UserDataManager.Instance.avatar;
            joinMessage.user_hash = GameController.user_hash;
            joinMessage.user_id = UserDataManager.Instance.id;
            joinMessage.club_id = clubId;

            GameUtil.SetLastGameCurrency(gameCurrency);

            string jsonMsg = JsonUtility.ToJson(joinMessage);
            AMQPConnectionManager.Instance.Publish(AMQPConnectionManager.ralvevexIncomingQueue, jsonMsg);
        }

        /// <summary>
        /// Follows the same branches as NewGameCreated for success, UNDER_CONSTRUCTION and
        /// GAME_IS_RESUMED. The general failure builds a detailed error and clears the saved game
        /// id.
        /// </summary>
        [AMQPMessageHandler(MessageID = AMQPMessagesCodes.JOIN_GAME)]
        public void JoinedIntoGame(string json)
        {
            NewGameDataMessage message = JsonUtility.FromJson<NewGameDataMessage>(json);

            if (message.success)
            {
                FindObjectOfType<MainMenuController>().loadingOverlay.Show(LocalizationManager.LangDictionary["Clubs.GameEntry"]);
                Debug.Log("Joined. Game Id: " + message.content);
                PlayerPrefs.SetString("lastHighLowGameId", message.content.ToString());
                PlayerPrefs.Save();
                SceneManager.LoadScene("HighLowGameScene");
            }
            else
            {
                if (message.code == ResponseCodes.UNDER_CONSTRUCTION)
                {
                    PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"],
                        LocalizationManager.LangDictionary["ResponseCodes.UNDER_CONSTRUCTION"] + message.content, () =>
                        {
                            Application.Quit();
                        });
                }
                else
                {
                    if (message.code == AMQPMessagesCodes.GAME_IS_RESUMED)
                    {
                        ResumeMessageData resumeData = JsonUtility.FromJson<ResumeMessageData>(json);
                        GameUtil.SetLastGameCurrency(resumeData.content.currency);
                        GameUtil.SetLastClubId(resumeData.content.club_id);

                        PlayerPrefs.SetString("lastHighLowGameId", resumeData.content.game_id.ToString());
                        PlayerPrefs.Save();

                        PopupsController.GetPopup<JoinGamePopup>().ShowDialog(resumeData.content.game_id.ToString(), delegate
                        {
                            FindObjectOfType<MainMenuController>().loadingOverlay.Show(LocalizationManager.LangDictionary["Clubs.GameEntry"]);
                            SceneManager.LoadScene("HighLowGameScene");
                        });
                    }
                    else
                    {
                        RalvevexGamesList gamesList = FindObjectOfType<RalvevexGamesList>();
                        if (gamesList != null)
                        {
                            gamesList.EnterError();
                        }

                        // The error is the unable-to-connect text plus content, then a new line
                        // with the mapped code text. A code missing from
                        // RabbitResponseCodesMessage.messages shows the ErrorCode text, a space
                        // and the number, for example "ErrorCode 42".
                        string error = LocalizationManager.LangDictionary["Different.UnableToConnectGame"] + message.content;
                        string codeMessage = "\n";
                        if (RabbitResponseCodesMessage.messages.ContainsKey(message.code))
                        {
                            codeMessage += RabbitResponseCodesMessage.messages[message.code];
                        }
                        else
                        {
                            codeMessage += LocalizationManager.LangDictionary["ErrorCode"] + " " + message.code;
                        }
                        error += codeMessage;
                        // For a tournament that has not started, the whole error text is replaced
                        // by the mapped message alone.
                        if (message.code == TournamentMessagesCodes.TOURNAMENT_IS_SOON)
                        {
                            error = RabbitResponseCodesMessage.messages[message.code];
                        }

                        Debug.Log("Can't join game " + message.content);
                        // Clears the stored id so a failed join leaves no game to return to.
                        PlayerPrefs.SetString("lastHighLowGameId", "");
                        FindObjectOfType<MainMenuController>().loadingOverlay.Hide();
                        PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], error);
                    }
                }
            }
        }

        /// <summary>
        /// Tells the games list an entry error happened, then explains why the game can't be
        /// entered. A GAME_CANCELLED code reports the cancellation. Any other code reads content as
        /// the user's win or loss.
        /// </summary>
        [AMQPMessageHandler(MessageID = AMQPMessagesCodes.JOIN_TO_ENDED_GAME_ERROR)]
        public void JoinToEndedGameError(string json)
        {
            RalvevexGamesList gamesList = FindObjectOfType<RalvevexGamesList>();
            if (gamesList != null)
            {
                gamesList.EnterError();
            }

            GameMessageData data = JsonUtility.FromJson<GameMessageData>(json);

            if (data.code == AMQPMessagesCodes.GAME_CANCELLED)
            {
                string error = LocalizationManager.LangDictionary["Different.UnableToConnectGame"] + data.game_id +
                                "\n" + LocalizationManager.LangDictionary["Different.GameCanceled"];
                PlayerPrefs.SetString("lastHighLowGameId", "");
                PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], error);
            } else
            {
                // bool.Parse accepts only "true" or "false", ignoring case and surrounding spaces.
                // Any other content throws a FormatException. That exception leaves the loading
                // overlay shown and makes HandleMessage return false.
                bool isWinner = bool.Parse(data.content);
                string error = LocalizationManager.LangDictionary["Different.UnableToConnectGame"] + data.game_id +
                                "\n" + LocalizationManager.LangDictionary["You"] + " " + (isWinner ? " " + LocalizationManager.LangDictionary["Won"] + "." : 
                                " " + LocalizationManager.LangDictionary["Lose"] + ".");
                PlayerPrefs.SetString("lastHighLowGameId", "");
                PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], error);
            }
                
            FindObjectOfType<MainMenuController>().loadingOverlay.Hide();
        }

        /// <summary>
        /// Listens for the UNDER_CONSTRUCTION response code used as an action id. The flag is set
        /// before parsing, so lobby pings stop even if the rest fails. UNDER_CONSTRUCTION_BI
        /// returns to the "menu" scene after the popup; any other code quits the app.
        /// </summary>
        [AMQPMessageHandler(MessageID = ResponseCodes.UNDER_CONSTRUCTION)]
        public void UnderConstructionMessageRacieved(string json)
        {
            routerUnderConstruction = true;
            GameMessageData message = JsonUtility.FromJson<GameMessageData>(json);
            
            if(message.code == ResponseCodes.UNDER_CONSTRUCTION_BI)
            {
                PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"],
                    LocalizationManager.LangDictionary["UNDER_CONSTRUCTION_BI"] + message.content, () =>
                    {
                        SceneManager.LoadScene("menu");
                    });
            } else
            {
                PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"],
                    LocalizationManager.LangDictionary["ResponseCodes.UNDER_CONSTRUCTION"] + message.content, () =>
                    {
                        Application.Quit();
                    });
            }
        }
    }
}
