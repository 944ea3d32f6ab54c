/*
 * Runs the long-backgammon lobby side of the message connection. It publishes ping, create, join
 * and spectator-join requests as JSON to the long-backgammon incoming queue and receives the
 * replies through methods marked with AMQPMessageHandler. Room list replies are merged by
 * OnRoomListUpdate into cachedGames, which then holds only visible games still waiting for an
 * opponent, and each merge invokes gamesListUpdated, which LongBackgammonGamesList subscribes to.
 * Successful create or join replies store the game id in PlayerPrefs and load the long-backgammon
 * game scene. Failures show popups, and under-construction replies quit the application or return
 * to the menu.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using SharedBackgammon;
using NotificationViewController;
using LongBackgammon;
using System;

namespace LongBackgammon
{
public class LongBackgammonLobbyMessageHandler : MonoBehaviour, IAMQPMessageHandler
{
    /// <summary>
    /// Listeners receive this same list instance, not a copy. A ping reply clears it before
    /// merging, while an update reply merges into what is already there.
    /// </summary>
    public List<SBLobbyGame> cachedGames = new List<SBLobbyGame>();
    public System.Action<List<SBLobbyGame>> gamesListUpdated;

    /// <summary>
    /// Set only by UnderConstructionMessageRacieved and never cleared in this class. Once it is
    /// true, SendLobbyPing sends nothing.
    /// </summary>
    private bool routerUnderConstruction = false;
    /// <summary>
    /// Holds the Time.time of the latest ping or update reply.
    /// </summary>
    public float lastPingAnswerTime;

    private void Start()
    {
        // Registration here and removal in OnDestroy bound the period in which the marked methods
        // receive messages.
        AMQPConnectionManager.Instance.AmqpMessagesMainHandler.RegisterEventsHandler(this, 2);
    }

    private void OnDestroy()
    {
        if (AMQPConnectionManager.Instance != null)
        {
            AMQPConnectionManager.Instance.AmqpMessagesMainHandler.UnregisterEventsHander(this);
        }
    }

    /// <summary>
    /// When under construction or disconnected it returns silently, so no reply will arrive and the
    /// games list keeps its loading state.
    /// </summary>
    public void SendLobbyPing()
    {
        if (routerUnderConstruction)
        {
            return;
        }
        if (!AMQPConnectionManager.Instance.IsConnected)
        {
            return;
        }

        var msgData = new BaseMessageData { action_id = AMQPMessagesCodes.PING_LOBBY, user_hash = UserInfo.UserHash };

        var json = JsonUtility.ToJson(msgData);
        AMQPConnectionManager.Instance.Publish(AMQPConnectionManager.longBackgammonIncomingQueue, json);
    }

    public void CreateGame(float start_rate, int max_rate_factor, bool beaver_rule, bool private_game, int currency, int points)
    {
        if (!AMQPConnectionManager.Instance.IsConnected)
        {
            Debug.Log("NOT CONNECTED");
            return;
        }

        // Unity's integer Random.Range excludes the upper bound, so the id sent is between 1 and
        // 99999.
        var msgData = new ShortBackgammon.CreateGameMessageDataLong
        {
            game_id = UnityEngine.Random.Range(1, 100000),
            user_hash = UserInfo.UserHash,
            action_id = AMQPMessagesCodes.NEW_GAME,
            user_id = UserDataManager.Instance.id,
            club_id = UnityEngine.Object.FindObjectOfType<ClubController>().ClubId,
            nickname = UserDataManager.Instance.userName,
            avatar = UserDataManager.Instance.avatar,
            start_rate = start_rate,
            max_rate_factor = max_rate_factor,
            beaver_rule = beaver_rule,
            points = points,
            private_game = private_game,
            currency_code = currency,
            game_type = 3
        };

        // Club and currency are stored when the request is sent, before any reply.
        GameUtil.SetLastClubId(msgData.club_id);
        GameUtil.SetLastGameCurrency(currency);

		GameUtil.SetTimerTournamentData ("");

        Debug.Log("SEND CREATE GAME MESSAGE");
        var json = JsonUtility.ToJson(msgData);

        AMQPConnectionManager.Instance.Publish(AMQPConnectionManager.longBackgammonIncomingQueue, json);
    }

    [AMQPMessageHandler(MessageID = AMQPMessagesCodes.NEW_GAME)]
    public void NewGameCreated(string json)
    {
        // Parsed as the short create-message class so that code, content and the tournament fields
        // can all be read from the reply.
        ShortBackgammon.CreateGameMessageDataShort responseMessage = JsonUtility.FromJson<ShortBackgammon.CreateGameMessageDataShort>(json);

        Debug.Log("New game created. Game Id: " + responseMessage.content);
        if (responseMessage.success)
        {
            UnityEngine.Object.FindObjectOfType<MainMenuController>().loadingOverlay.Show(LocalizationManager.LangDictionary["GameCreation"] + "...");
            // On success, content is the new game id, stored under the last long-backgammon game
            // key before the scene loads.
            PlayerPrefs.SetString(LongBackgammonGameController.LAST_LONG_BACKGAMMON_GAME_ID_KEY, responseMessage.content);
            PlayerPrefs.Save();
            ScreenOrientationManager.SetLandscapeOrientation();
            SceneManager.LoadScene("LongBackgammonGameScene");
        }
        else if (responseMessage.code == ResponseCodes.UNDER_CONSTRUCTION)
        {
            // Closing this popup quits the application.
            PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["TopMenu.Error"], LocalizationManager.LangDictionary["ResponseCodes.UNDER_CONSTRUCTION"] + responseMessage.content, () =>
            {
                Application.Quit();
            }, 5f);
        }
		else if (responseMessage.code == AMQPMessagesCodes.GAME_IS_RESUMED) // join already joined game
		{
			// The same JSON is parsed again because a resume reply carries an object in content
			// with the game id, currency and club id.
			var resumeData = JsonUtility.FromJson<ResumeMessageData>(json);

			Debug.Log("Resumed. Game Id: " + resumeData.content.game_id);

			GameUtil.SetLastGameCurrency(resumeData.content.currency);
			GameUtil.SetLastClubId(resumeData.content.club_id);

			PlayerPrefs.SetString(LongBackgammonGameController.LAST_LONG_BACKGAMMON_GAME_ID_KEY, resumeData.content.game_id.ToString());
			PlayerPrefs.Save();

			// The popup shows the resumed game id, and its callback loads the game scene.
			PopupsController.GetPopup<JoinGamePopup>().ShowDialog(resumeData.content.game_id.ToString(), () =>
			{
				UnityEngine.Object.FindObjectOfType<MainMenuController>().loadingOverlay.Show(LocalizationManager.LangDictionary["GameCreation"] + "...");
				ScreenOrientationManager.SetLandscapeOrientation();
				SceneManager.LoadScene("LongBackgammonGameScene");
			}, 3f);
		}
		else
        {
            // In this last branch every case shows the no-funds text except a failure with the
            // tournament-soon code.
            if (!responseMessage.success)
            {
				if (responseMessage.code == TournamentMessagesCodes.TOURNAMENT_IS_SOON)
				{
					string errorMessage = "";
					// Built from the tournament name, its id and its start time converted from
					// Unix time.
					errorMessage = LocalizationManager.LangDictionary["Tournament"] + ": " + responseMessage.tournament_name + "\nId: " + responseMessage.tournament_id + "\n" + LocalizationManager.LangDictionary["StartTime2"] + ": " + TournamentUtilit.ConvertUnixTime (responseMessage.tournament_start).ToString ("dd:MM:yyyy -HH:mm");
					PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], errorMessage);
				} 
				else
				{
					PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], LocalizationManager.LangDictionary["ResponseCodes.NO_FUNDS"]);
				}
            }
            else
            {
                PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], LocalizationManager.LangDictionary["ResponseCodes.NO_FUNDS"]);
            }

            // The loading overlay is hidden in every path of this last branch.
            UnityEngine.Object.FindObjectOfType<MainMenuController>().loadingOverlay.Hide();
        }
    }

    public void JoinGame(long gameId, long clubId, int currency)
    {
        // Reuses the create-message class with the JOIN_GAME action. Fields left unset are still
        // serialized with their defaults, so jacoby_rule goes out as true.
        var msgData = new ShortBackgammon.CreateGameMessageDataShort();
        msgData.action_id = AMQPMessagesCodes.JOIN_GAME;
        msgData.game_id = gameId;
        msgData.nickname = UserDataManager.Instance.userName;
        msgData.avatar = UserDataManager.Instance.avatar;
        msgData.user_hash = UserInfo.UserHash;
        msgData.user_id = UserDataManager.Instance.id;
        msgData.club_id = clubId;
        msgData.currency_code = currency;

        GameUtil.SetLastGameCurrency(currency);
        
        var json = JsonUtility.ToJson(msgData);
        AMQPConnectionManager.Instance.Publish(AMQPConnectionManager.longBackgammonIncomingQueue, json);
    }

    /// <summary>
    /// Unlike JoinGame, this shows the loading overlay before sending and sends no club id, so
    /// club_id stays 0.
    /// </summary>
    public void JoinGameAsSpectator(long gameId, int currency)
    {
        UnityEngine.Object.FindObjectOfType<MainMenuController>().loadingOverlay.Show(LocalizationManager.LangDictionary["Different.EnteringAsObserver"]);
        var msgData = new ShortBackgammon.CreateGameMessageDataShort();
        msgData.action_id = AMQPMessagesCodes.JOIN_GAME_AS_SPECTATOR;
        msgData.game_id = gameId;
        msgData.nickname = UserDataManager.Instance.userName;
        msgData.avatar = UserDataManager.Instance.avatar;
        msgData.user_hash = UserInfo.UserHash;
        msgData.user_id = UserDataManager.Instance.id;
        msgData.currency_code = currency;

        GameUtil.SetLastGameCurrency(currency);

        var json = JsonUtility.ToJson(msgData);
        AMQPConnectionManager.Instance.Publish(AMQPConnectionManager.longBackgammonIncomingQueue, json);
    }

    [AMQPMessageHandler(MessageID = AMQPMessagesCodes.JOIN_GAME)]
    public void JoinedIntoGame(string json)
	{
        var newGameDataMessage = JsonUtility.FromJson<NewGameDataMessage>(json);
		if (!newGameDataMessage.success && newGameDataMessage.code == AMQPMessagesCodes.GAME_IS_RESUMED) // join already joined game
		{
			var resumeData = JsonUtility.FromJson<ResumeMessageData>(json);

			Debug.Log("Resumed. Game Id: " + resumeData.content.game_id);

			GameUtil.SetLastGameCurrency(resumeData.content.currency);
			GameUtil.SetLastClubId(resumeData.content.club_id);

			PlayerPrefs.SetString(LongBackgammonGameController.LAST_LONG_BACKGAMMON_GAME_ID_KEY, resumeData.content.game_id.ToString());
			PlayerPrefs.Save();

			PopupsController.GetPopup<JoinGamePopup>().ShowDialog(resumeData.content.game_id.ToString(), () =>
			{
				UnityEngine.Object.FindObjectOfType<MainMenuController>().loadingOverlay.Show(LocalizationManager.LangDictionary["Clubs.GameEntry"]);
				ScreenOrientationManager.SetLandscapeOrientation();
				SceneManager.LoadScene("LongBackgammonGameScene");
			}, 3f);
		}
		else
		{
            UnityEngine.Object.FindObjectOfType<MainMenuController>().loadingOverlay.Show(LocalizationManager.LangDictionary["Clubs.GameEntry"]);
            JoinedIntoGame(newGameDataMessage, true);
        }
    }

    [AMQPMessageHandler(MessageID = AMQPMessagesCodes.JOIN_GAME_AS_SPECTATOR)]
    public void JoinedIntoGameAsSpectator(string json)
    {
        var newGameDataMessage = JsonUtility.FromJson<NewGameDataMessage>(json);
        JoinedIntoGame(newGameDataMessage, false);
    }

    /// <summary>
    /// On success, asPlayer picks which PlayerPrefs key gets the game id before the scene loads. On
    /// failure, under construction quits the app; any other code unlocks the games list and shows
    /// an error popup.
    /// </summary>
    public void JoinedIntoGame(NewGameDataMessage newGameData, bool asPlayer)
    {
        if (newGameData.success)
        {
            Debug.Log("Joined. Game Id: " + newGameData.content);

            if (asPlayer)
            {
                PlayerPrefs.SetString(LongBackgammonGameController.LAST_LONG_BACKGAMMON_GAME_ID_KEY, newGameData.content.ToString());
            }
            else
            {
                PlayerPrefs.SetString(LongBackgammonGameController.LAST_LONG_BACKGAMMON_SPECTATOR_GAME_ID_KEY, newGameData.content.ToString());
            }

            PlayerPrefs.Save();
            ScreenOrientationManager.SetLandscapeOrientation();
            SceneManager.LoadScene("LongBackgammonGameScene");
        }
        else
        {
            if (newGameData.code == ResponseCodes.UNDER_CONSTRUCTION)
            {
                PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], LocalizationManager.LangDictionary["ResponseCodes.UNDER_CONSTRUCTION"] + newGameData.content, () =>
                {
                    Application.Quit();
                }, 5f);
            }
            else
            {
                // Unlocks the room buttons that Enter or EnterAsSpectator locked.
                LongBackgammonGamesList gamesList = UnityEngine.Object.FindObjectOfType<LongBackgammonGamesList>();
                if (gamesList != null)
                {
                    gamesList.EnterError();
                }

                string message = LocalizationManager.LangDictionary["Different.UnableToConnectGame"] + newGameData.content;
                var partMessage = "\n";

                // Known codes use the text from the message table; an unknown code such as 999
                // appends the localized error-code label followed by " 999".
                if (RabbitResponseCodesMessage.messages.ContainsKey(newGameData.code))
                {
                    partMessage += RabbitResponseCodesMessage.messages[newGameData.code];
                }
                else
                {
                    partMessage += LocalizationManager.LangDictionary["ErrorCode"] + " " + newGameData.code;
                }

                message += partMessage;
				// For the tournament-soon code, the whole text is replaced by that code's table
				// entry alone.
				if (newGameData.code == TournamentMessagesCodes.TOURNAMENT_IS_SOON)
				{
					message = RabbitResponseCodesMessage.messages [newGameData.code];
				}

				Debug.Log("Can't join game " + newGameData.content);
                // Both stored ids are cleared so a failed join is not treated as the last game.
                PlayerPrefs.SetString(LongBackgammonGameController.LAST_LONG_BACKGAMMON_GAME_ID_KEY, "");
                PlayerPrefs.SetString(LongBackgammonGameController.LAST_LONG_BACKGAMMON_SPECTATOR_GAME_ID_KEY, "");
                UnityEngine.Object.FindObjectOfType<MainMenuController>().loadingOverlay.Hide();
                PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["TopMenu.Error"], message, null, 0f);
            }
        }
    }

    [AMQPMessageHandler(MessageID = AMQPMessagesCodes.PING_LOBBY)]
    public void EnteredToLobby(string json)
    {
        lastPingAnswerTime = Time.time;
        LobbyMessageData data = JsonUtility.FromJson<LobbyMessageData>(json);
        cachedGames.Clear();
        if (data.success)
        {
            OnRoomListUpdate(data.content);
        }
        else
        {
            if (data.code == ResponseCodes.UNDER_CONSTRUCTION)
            {
                // The reply is parsed a second time as GameMessageData to read its content as text
                // for the popup.
                PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["TopMenu.Error"], LocalizationManager.LangDictionary["ResponseCodes.UNDER_CONSTRUCTION"] + JsonUtility.FromJson<GameMessageData>(json).content, () =>
                {
                    Application.Quit();
                }, 5f);
            }
        }
    }

    [AMQPMessageHandler(MessageID = AMQPMessagesCodes.UPDATE_LOBBY)]
    public void UpdateLobby(string json)
    {
        lastPingAnswerTime = Time.time;
        LobbyMessageData data = JsonUtility.FromJson<LobbyMessageData>(json);
        if (data.content == null)
        {
            data.content = new SBLobbyGame[0];
        }
        OnRoomListUpdate(data.content);
    }

    [AMQPMessageHandler(MessageID = ResponseCodes.UNDER_CONSTRUCTION)]
    public void UnderConstructionMessageRacieved(string json)
    {
        routerUnderConstruction = true;
        GameMessageData data = JsonUtility.FromJson<GameMessageData>(json);
        if (data.code == ResponseCodes.UNDER_CONSTRUCTION_LB)
        {
            PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], LocalizationManager.LangDictionary["UNDER_CONSTRUCTION_LB"] + data.content, () =>
            {
                SceneManager.LoadScene("menu");
            }, 5f);
        }
        else
        {
            PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], LocalizationManager.LangDictionary["ResponseCodes.UNDER_CONSTRUCTION"] + data.content, () =>
            {
                Application.Quit();
            }, 5f);
        }
    }

    /// <summary>
    /// Merges a room list into cachedGames by game id and currency. For example, if the cache holds
    /// waiting game 5 and an update reports game 5 no longer waiting, it is removed. A new visible
    /// waiting game 7 is added. An invisible game 7 removes any cached copy and is not added back.
    /// </summary>
    public void OnRoomListUpdate(SBLobbyGame[] roomList)
    {
        LongBackgammonGamesList gamesList = UnityEngine.Object.FindObjectOfType<LongBackgammonGamesList>();
        if (gamesList != null)
        {
            // Marks that the server has answered, which lets the games list show its empty-games
            // label.
            gamesList.pingRecieved = true;
        }
        Debug.Log("OnRoomListUpdate");
        if (roomList == null)
        {
            roomList = new SBLobbyGame[0];
        }

        foreach (var gameData in roomList)
        {
            var cachedRoom = GetCachedRoom(gameData.game_id, gameData.currency);

            // Games that are not WAITING, or that are waiting for opponent confirmation, are
            // dropped from the cache and never added.
            var canRemoveRoom = gameData.status != ShortBackgammon.GameStatus.WAITING || gameData.gameState == "OpponentConfirmation";
            if (canRemoveRoom)
            {
                if (cachedRoom != null)
                {
                    cachedGames.Remove(cachedRoom);
                }
                continue;
            }

            // The older copy is removed so only the latest data stays. The entry moves to the end
            // of the list, and the games list sorts again anyway.
            if (cachedRoom != null)
            {
                cachedGames.Remove(cachedRoom);
            }

            if (!gameData.visible) continue;
            cachedGames.Add(gameData);
        }
        if (gamesListUpdated != null)
        {
            gamesListUpdated.Invoke(cachedGames);
        }
    }

    /// <summary>
    /// A room is identified by the pair of game id and currency, so the same id in two currencies
    /// counts as two rooms.
    /// </summary>
    private SBLobbyGame GetCachedRoom(long gameId, int currency)
    {
        foreach (var g in cachedGames)
        {
            if (g.game_id == gameId && g.currency == currency)
            {
                return g;
            }
        }
        return null;
    }
}
}
