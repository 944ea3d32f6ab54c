/*
 * Connects the short-backgammon lobby to the AMQP message bus. Outgoing methods fill a
 * CreateGameMessageDataShort or BaseMessageData with the current user's identity, serialize it
 * with JsonUtility and publish it to the backgammon incoming queue. The attribute-marked handlers
 * parse the replies and either load ShortBackgammonGameScene or show an error popup. Lobby replies
 * feed OnRoomListUpdate, which keeps cachedGames as the visible waiting games, keyed by game id
 * plus currency, and passes that list to gamesListUpdated. Once an under-construction message
 * arrives, routerUnderConstruction stops further lobby pings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ShortBackgammon {
	public class ShortBackgammonLobbyMessageHandler : MonoBehaviour, IAMQPMessageHandler {
		/// <summary>
		/// Invoked with cachedGames itself after every room-list update, so subscribers receive the
		/// live list rather than a copy.
		/// </summary>
		public Action<List<SBLobbyGame>> gamesListUpdated;
		/// <summary>
		/// Holds only games whose status is WAITING, whose state is not OpponentConfirmation and
		/// that are visible, with at most one entry per game id and currency pair.
		/// </summary>
		public List<SBLobbyGame> cachedGames = new List<SBLobbyGame>();
		/// <summary>
		/// Set only by UnderConstructionMessageRacieved, and nothing in this class clears it, so
		/// pings stay suppressed for the rest of this component's lifetime.
		/// </summary>
		bool routerUnderConstruction;
		/// <summary>
		/// Time.time of the latest SBLobby or UpdateLobby reply.
		/// </summary>
		public float lastPingAnswerTime;

		void Start() {
			// Registers with the main AMQP handler in Start; OnDestroy undoes the registration.
			AMQPConnectionManager.Instance.AmqpMessagesMainHandler.RegisterEventsHandler(this, 3);
		}

		void OnDestroy() {
			if (AMQPConnectionManager.Instance != null) {
				// The null check skips unregistering when no connection manager instance exists at
				// teardown.
				AMQPConnectionManager.Instance.AmqpMessagesMainHandler.UnregisterEventsHander(this);
			}
		}

		/// <summary>
		/// Requests the full lobby list, whose reply is handled by EnteredToLobby. Does nothing
		/// while under construction or disconnected.
		/// </summary>
		public void SendLobbyPing() {
			if (routerUnderConstruction) {
				return;
			}

			if (!AMQPConnectionManager.Instance.IsConnected) {
				return;
			}

			BaseMessageData content = new BaseMessageData();
			content.action_id = (int) ShortBackgammonMessageTypes.SBLobby;
			content.user_hash = UserInfo.UserHash;
			string jsonToSend = JsonUtility.ToJson(content);

			AMQPConnectionManager.Instance.Publish(AMQPConnectionManager.backgammonIncomingQueue, jsonToSend);
		}

		public void CreateGame(float start_rate, int rate_factor, bool private_game, int currency, bool jacoby_rule, bool beaver_rule, bool auto_double_rule, int points) {
			if (!AMQPConnectionManager.Instance.IsConnected) {
				Debug.Log("NOT CONNECTED");
				return;
			}

			CreateGameMessageDataShort content = new CreateGameMessageDataShort();
			// Random.Range with int bounds excludes the upper bound, so the id falls between 1 and
			// 99999.
			content.game_id = UnityEngine.Random.Range(1, 100000);
			content.user_hash = UserInfo.UserHash;
			content.action_id = (int)ShortBackgammonMessageTypes.CreateGame;
			content.user_id = UserDataManager.Instance.id;
			// The club id comes from whichever ClubController is in the scene and is also stored
			// as the last club id below.
			content.club_id = FindObjectOfType<ClubController>().ClubId;
			content.nickname = UserDataManager.Instance.userName;
			content.avatar = UserDataManager.Instance.avatar;
			content.start_rate = start_rate;
			content.max_rate_factor = rate_factor;
			content.jacoby_rule = jacoby_rule;
			content.beaver_rule = beaver_rule;
			content.auto_double_rule = auto_double_rule;
			content.private_game = private_game;
			content.currency_code = currency;
			content.game_type = 3;
			content.points = points;

			// The last club and currency are stored before the request is published, whether or
			// not the server later accepts it.
			GameUtil.SetLastClubId(content.club_id);
			GameUtil.SetLastGameCurrency(currency);
			GameUtil.SetTimerTournamentData("");

			Debug.Log("SEND CREATE GAME MESSAGE");

			string jsonToSend = JsonUtility.ToJson(content);
			AMQPConnectionManager.Instance.Publish(AMQPConnectionManager.backgammonIncomingQueue, jsonToSend);
		}

		/// <summary>
		/// Reply to CreateGame. On success, content carries the new game id as a string, which is
		/// written to PlayerPrefs and saved before the orientation switch and the scene load.
		/// </summary>
		[AMQPMessageHandler(MessageID = (int)ShortBackgammonMessageTypes.CreateGame)]
		public void NewGameCreated(string json) {
			CreateGameMessageDataShort gameReadyData = JsonUtility.FromJson<CreateGameMessageDataShort>(json);
			Debug.Log("New game created. Game Id: " + gameReadyData.content);
			if (gameReadyData.success) {
				FindObjectOfType<MainMenuController>().loadingOverlay.Show(LocalizationManager.LangDictionary["GameCreation"] + "...");
                PlayerPrefs.SetString(ShortBackgammonGameController.LAST_SHORT_BACKGAMMON_GAME_ID_KEY, gameReadyData.content);
                PlayerPrefs.Save();
                ScreenOrientationManager.SetLandscapeOrientation();
				SceneManager.LoadScene("ShortBackgammonGameScene");
            } else if (gameReadyData.code == ResponseCodes.UNDER_CONSTRUCTION) {
                // The popup's callback quits the application.
                PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], LocalizationManager.LangDictionary["ResponseCodes.UNDER_CONSTRUCTION"] + gameReadyData.content, () => {
                    Application.Quit();
                }, 5f, 0);
            } else if (gameReadyData.code == AMQPMessagesCodes.GAME_IS_RESUMED) {
                // For a resumed game the same JSON is parsed again as ResumeMessageData, because
                // content is then an object with game id, currency and club id rather than a
                // string.
                ResumeMessageData data = JsonUtility.FromJson<ResumeMessageData>(json);
                Debug.Log("Resumed. Game Id: " + data.content.game_id);
                GameUtil.SetLastGameCurrency(data.content.currency);
                GameUtil.SetLastClubId(data.content.club_id);
                PlayerPrefs.SetString(ShortBackgammonGameController.LAST_SHORT_BACKGAMMON_GAME_ID_KEY, data.content.game_id.ToString());
                PlayerPrefs.Save();
                // Here the scene load is deferred to the callback passed to JoinGamePopup, while
                // the saved id, currency and club id are already in place.
                PopupsController.GetPopup<JoinGamePopup>().ShowDialog(data.content.game_id.ToString(), () => {
					FindObjectOfType<MainMenuController>().loadingOverlay.Show(LocalizationManager.LangDictionary["GameCreation"] + "...");
                    ScreenOrientationManager.SetLandscapeOrientation();
                    SceneManager.LoadScene("ShortBackgammonGameScene");
                }, 3);
            } else {
                string msg = "";
                if (!gameReadyData.success) {
                    // A tournament that is about to start gets a message with its name, id and
                    // start time formatted as dd:MM:yyyy -HH:mm; other failures fall back to the
                    // no-funds text.
                    if (gameReadyData.code == TournamentMessagesCodes.TOURNAMENT_IS_SOON) {
                        msg = LocalizationManager.LangDictionary["Tournament"] + ": " + gameReadyData.tournament_name +
                              "\nId: " + gameReadyData.tournament_id + "\n" + LocalizationManager.LangDictionary["StartTime2"] + ": " + TournamentUtilit.ConvertUnixTime(gameReadyData.tournament_start).ToString("dd:MM:yyyy -HH:mm");
                    } else {
                        msg = LocalizationManager.LangDictionary["ResponseCodes.NO_FUNDS"];
                    }
                } else {
                    msg = LocalizationManager.LangDictionary["ResponseCodes.NO_FUNDS"];
                }
                PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], msg, null, 0f, 0);
                // Hides the loading overlay, which the success and resume paths instead leave
                // showing for the scene load.
                FindObjectOfType<MainMenuController>().loadingOverlay.Hide();
            }

        }

		/// <summary>
		/// Sends a join request as a player, whose reply arrives in JoinedIntoGame(string). Only
		/// the currency is remembered locally here, not the club id.
		/// </summary>
		public void JoinGame(long gameId, long clubId, int currency) {
			CreateGameMessageDataShort content = new CreateGameMessageDataShort();
			content.action_id = (int)ShortBackgammonMessageTypes.JoinGame;
			content.game_id = gameId;
			content.nickname = UserDataManager.Instance.userName;
			content.avatar = UserDataManager.Instance.avatar;
			content.user_hash = UserInfo.UserHash;
			content.user_id = UserDataManager.Instance.id;
			content.club_id = clubId;
			content.currency_code = currency;

			GameUtil.SetLastGameCurrency(currency);

			string jsonToSend = JsonUtility.ToJson(content);
			AMQPConnectionManager.Instance.Publish(AMQPConnectionManager.backgammonIncomingQueue, jsonToSend);
		}

		/// <summary>
		/// Shows the observer loading overlay before publishing, and the reply arrives in
		/// JoinedIntoGameAsSpectator. No club id is set on this request.
		/// </summary>
		public void JoinGameAsSpectator(long gameId, int currency) {
			FindObjectOfType<MainMenuController>().loadingOverlay.Show(LocalizationManager.LangDictionary["Different.EnteringAsObserver"] + "...");
			CreateGameMessageDataShort content = new CreateGameMessageDataShort();
			content.action_id = (int)ShortBackgammonMessageTypes.JoinGameAsSpectator;
			content.game_id = gameId;
			content.nickname = UserDataManager.Instance.userName;
			content.avatar = UserDataManager.Instance.avatar;
			content.user_hash = UserInfo.UserHash;
			content.user_id = UserDataManager.Instance.id;
			content.currency_code = currency;

			GameUtil.SetLastGameCurrency(currency);

			string jsonToSend = JsonUtility.ToJson(content);
			AMQPConnectionManager.Instance.Publish(AMQPConnectionManager.backgammonIncomingQueue, jsonToSend);
		}

		/// <summary>
		/// Reply to a player join. A failed reply with code GAME_IS_RESUMED is handled as a resume,
		/// as in NewGameCreated, and returns early. Every other reply shows the entry overlay and
		/// goes through the shared overload with asPlayer true.
		/// </summary>
		[AMQPMessageHandler(MessageID = (int)ShortBackgammonMessageTypes.JoinGame)]
		public void JoinedIntoGame(string json) {
			Debug.Log("JOINED GAME MESSAGE HANDLER");
			NewGameDataMessage newGameMessageData = JsonUtility.FromJson<NewGameDataMessage>(json);
			if (!newGameMessageData.success && newGameMessageData.code == AMQPMessagesCodes.GAME_IS_RESUMED) {
                ResumeMessageData data = JsonUtility.FromJson<ResumeMessageData>(json);
                Debug.Log("Resumed. Game Id: " + data.content.game_id);
                GameUtil.SetLastGameCurrency(data.content.currency);
                GameUtil.SetLastClubId(data.content.club_id);
                PlayerPrefs.SetString(ShortBackgammonGameController.LAST_SHORT_BACKGAMMON_GAME_ID_KEY, data.content.game_id.ToString());
                PlayerPrefs.Save();
                PopupsController.GetPopup<JoinGamePopup>().ShowDialog(data.content.game_id.ToString(), () => {
					FindObjectOfType<MainMenuController>().loadingOverlay.Show(LocalizationManager.LangDictionary["Clubs.GameEntry"]);
                    ScreenOrientationManager.SetLandscapeOrientation();
                    SceneManager.LoadScene("ShortBackgammonGameScene");
                }, 3);
				return;
            }

            FindObjectOfType<MainMenuController>().loadingOverlay.Show(LocalizationManager.LangDictionary["Clubs.GameEntry"]);
            JoinedIntoGame(newGameMessageData, true);
		}

		/// <summary>
		/// Spectator replies skip the resume check and the overlay, since JoinGameAsSpectator
		/// already showed one.
		/// </summary>
		[AMQPMessageHandler(MessageID = (int)ShortBackgammonMessageTypes.JoinGameAsSpectator)]
		public void JoinedIntoGameAsSpectator(string json) {
			NewGameDataMessage newGameMessageData = JsonUtility.FromJson<NewGameDataMessage>(json);
			JoinedIntoGame(newGameMessageData, false);
		}

		/// <summary>
		/// Shared outcome handling for player and spectator joins; asPlayer only decides which
		/// PlayerPrefs key receives the game id.
		/// </summary>
		public void JoinedIntoGame(NewGameDataMessage newGameData, bool asPlayer) {
			if (newGameData.success) {
				Debug.Log("Joined. Game Id: " + newGameData.content);
				if (asPlayer) {
					PlayerPrefs.SetString(ShortBackgammonGameController.LAST_SHORT_BACKGAMMON_GAME_ID_KEY, newGameData.content.ToString());
				} else {
					PlayerPrefs.SetString(ShortBackgammonGameController.LAST_SHORT_BACKGAMMON_SPECTATOR_GAME_ID_KEY, newGameData.content.ToString());
				}
				PlayerPrefs.Save();
				ScreenOrientationManager.SetLandscapeOrientation();
				SceneManager.LoadScene("ShortBackgammonGameScene");
			} else if (newGameData.code == ResponseCodes.UNDER_CONSTRUCTION) {
				PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], LocalizationManager.LangDictionary["ResponseCodes.UNDER_CONSTRUCTION"] + newGameData.content, () => {
					Application.Quit();
				}, 5f, 0);
			} else {
				ShortBackgammonGamesList gameList = FindObjectOfType<ShortBackgammonGamesList>();

				if (gameList != null) {
					// Notifies the games list through EnterError when one is present in the scene.
					gameList.EnterError();
				}
				
				// The message is the unable-to-connect text, then the content, a newline, and
				// either the RabbitResponseCodesMessage text for the code or the "ErrorCode" label
				// followed by the number.
				string msg = LocalizationManager.LangDictionary["Different.UnableToConnectGame"] + newGameData.content;
				string codeMsg = "\n";
				if (RabbitResponseCodesMessage.messages.ContainsKey(newGameData.code)) {
					codeMsg += RabbitResponseCodesMessage.messages[newGameData.code];
				} else {
					codeMsg += LocalizationManager.LangDictionary["ErrorCode"] + " " + newGameData.code;
				}

				msg += codeMsg;
				// For TOURNAMENT_IS_SOON the whole composed text is replaced by the table's
				// message for that code.
				if (newGameData.code == TournamentMessagesCodes.TOURNAMENT_IS_SOON) {
					msg = RabbitResponseCodesMessage.messages[newGameData.code];
				}

				Debug.Log("Can't join game " + newGameData.content);
				// Both saved ids are cleared so a failed join leaves no stale game id for either
				// role. Unlike the success path, no Save call follows.
				PlayerPrefs.SetString(ShortBackgammonGameController.LAST_SHORT_BACKGAMMON_GAME_ID_KEY, "");
				PlayerPrefs.SetString(ShortBackgammonGameController.LAST_SHORT_BACKGAMMON_SPECTATOR_GAME_ID_KEY, "");

				FindObjectOfType<MainMenuController>().loadingOverlay.Hide();
				PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], msg, null, 0f, 0);
			}
		}
		
		/// <summary>
		/// Reply to SendLobbyPing with the full list. The cache is cleared first so this reply
		/// rebuilds it from scratch; on failure the cache stays empty and gamesListUpdated is not
		/// raised.
		/// </summary>
		[AMQPMessageHandler(MessageID = (int)ShortBackgammonMessageTypes.SBLobby)]
		public void EnteredToLobby(string json) {
			lastPingAnswerTime = Time.time;
			LobbyMessageData lobbyData = JsonUtility.FromJson<LobbyMessageData>(json);
			cachedGames.Clear();
			if (lobbyData.success) {
				OnRoomListUpdate(lobbyData.content);
			} else {
                if (lobbyData.code == ResponseCodes.UNDER_CONSTRUCTION) {
                    // The text appended to the message comes from parsing the JSON again as
                    // GameMessageData and taking its content.
                    PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], LocalizationManager.LangDictionary["ResponseCodes.UNDER_CONSTRUCTION"] + JsonUtility.FromJson<GameMessageData>(json).content, () => {
                        Application.Quit();
                    }, 5f, 0);
                }
			}
		}

		/// <summary>
		/// Incremental update: unlike EnteredToLobby, the cache is not cleared, so these entries
		/// are merged into what is cached. Missing content becomes an empty array, which still
		/// raises gamesListUpdated.
		/// </summary>
		[AMQPMessageHandler(MessageID = (int)ShortBackgammonMessageTypes.UpdateLobby)]
		public void UpdateLobby(string json) {
			lastPingAnswerTime = Time.time;
			var lobbyData = JsonUtility.FromJson<LobbyMessageData>(json);
			if (lobbyData.content == null) {
				lobbyData.content = new SBLobbyGame[0];
			}
			OnRoomListUpdate(lobbyData.content);
		}

		/// <summary>
		/// The flag is set before any popup, so lobby pings stop at once. From the popup callback,
		/// UNDER_CONSTRUCTION_SB loads the "menu" scene, while any other code quits the
		/// application.
		/// </summary>
		[AMQPMessageHandler(MessageID = (int)ShortBackgammonMessageTypes.UnderConstruction)]
		public void UnderConstructionMessageRacieved(string json) {
			routerUnderConstruction = true;

			var underConstructionData = JsonUtility.FromJson<GameMessageData>(json);
			if (underConstructionData.code == ResponseCodes.UNDER_CONSTRUCTION_SB) {
				PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], LocalizationManager.LangDictionary["UNDER_CONSTRUCTION_SB"] + underConstructionData.content, () => {
					SceneManager.LoadScene("menu");
				}, 5f, 0);
			} else {
				PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], LocalizationManager.LangDictionary["ResponseCodes.UNDER_CONSTRUCTION"] + underConstructionData.content, () => {
					Application.Quit();
				}, 5f, 0);
			}
		}

		/// <summary>
		/// Merges a batch of lobby games into cachedGames. Each incoming game first drops any
		/// cached entry with the same id and currency, then is re-added only if it is waiting, not
		/// in OpponentConfirmation and visible. For example, a cached game that arrives with a
		/// status other than WAITING is removed and not replaced.
		/// </summary>
		public void OnRoomListUpdate(SBLobbyGame[] roomList) {
			Debug.Log("OnRoomListUpdate");
			ShortBackgammonGamesList gameList = FindObjectOfType<ShortBackgammonGamesList>();

			if (gameList != null) {
				// Marks on the games list that a lobby reply has come in.
				gameList.pingRecieved = true;
			}

			if (roomList == null) {
				roomList = new SBLobbyGame[0];
			}

			foreach (SBLobbyGame game in roomList) {
				SBLobbyGame cachedRoom = GetCachedRoom(game.game_id, game.currency);

				bool needToRemove = game.status != GameStatus.WAITING || game.gameState == "OpponentConfirmation";

				if (needToRemove) {
					if (cachedRoom != null) {
						cachedGames.Remove(cachedRoom);
					}

					continue;
				}

				if (cachedRoom != null) {
					cachedGames.Remove(cachedRoom);
				}
				// An invisible waiting game also leaves the cache, since its old entry was removed
				// just above.
				if (game.visible) {
					cachedGames.Add(game);
				}
			}

			if (gamesListUpdated != null) {
				gamesListUpdated(cachedGames);
			}
		}

		/// <summary>
		/// Linear search for the first cached game with the same id and currency; returns null when
		/// none matches.
		/// </summary>
		SBLobbyGame GetCachedRoom(long gameId, int currency) {
			foreach (SBLobbyGame game in cachedGames) {
				if (game.game_id == gameId && game.currency == currency) {
					return game;
				}
			}

			return null;
		}
	}
}
