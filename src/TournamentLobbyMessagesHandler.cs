/*
 * Links the tournament lobby UI to the AMQP tournament queue. The public Send, Register, Rebuy and
 * Join methods build JSON messages stamped with the user hash and publish them. Methods tagged
 * with AMQPMessageHandler parse replies and pushes by action id and pass results to the public
 * Action fields the UI assigns. While connected, Update sends a general ping every four seconds.
 * Replies that arrive during a game go to that scene's popups or callbacks, while in the menu they
 * open popups directly. The last start reminder is kept so StartTournamentTimerOnGammonDesk can
 * rebuild its timer data later.
 */
using System;
using HighLowGame;
using LongBackgammon;
using ShortBackgammon;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TournamentLobbyMessagesHandler : MonoBehaviour, IAMQPMessageHandler
{
	public Action<Tournament[]> tournamentHallListRecieved;

	public Action<Tournament[]> tournamentHallListUpdated;

	public Action<Tournament> tournamentInfoUpdated;

	public Action<TournamentStage> tournamentStageInfoUpdated;

	/// <summary>
	/// Called with false after a successful registration reply and with true after a successful
	/// unregistration reply.
	/// </summary>
	public Action<bool> registerInTournament;

	/// <summary>
	/// Called with no arguments whenever a register, unregister or rebuy reply reports failure.
	/// </summary>
	public Action registerInTournamentFailed;

	/// <summary>
	/// Popup request with a title, a text, a float and a callback: the float is 3 for registration
	/// and unregistration successes and 0 elsewhere, and the callback is passed as null in every
	/// call here.
	/// </summary>
	public Action<string, string, float, Action> showInfoPopup;

	public Action<string, Action, float> showWaitingPopup;

	/// <summary>
	/// Confirm dialog request with a text, two button labels, three callbacks, a float and a label
	/// prefix. The reminder handler opens a second dialog from inside the first two callbacks.
	/// </summary>
	public Action<string, string, string, Action, Action, Action, float, string> showTournamentConfirmDialog;

	/// <summary>
	/// Receives a start time and the tournament name for the final reminder. After stage 1 the
	/// start time is the stage start. It is raised at once, or stored on a game-over popup that is
	/// still animating.
	/// </summary>
	public Action<long, string> tournamentLastReminder;

	public Action<TimerTournamentData> startTournamentGameTimer;

	public Action<WinMessageData> showPrizePopup;

	public Action<RebuyStartedInfoContent> rebuyTimerStart;

	public Action<TournamentReminderRecievedData> transitionNextStageRecieved;

	public Action tournamentInvitationRecieved;

	/// <summary>
	/// Seconds between general pings sent from Update.
	/// </summary>
	private float lobbyPingDelay = 4f;

	/// <summary>
	/// Grows by frame time only while connected. It is reset to zero rather than reduced by the
	/// delay, so the overshoot of each interval is dropped.
	/// </summary>
	private float lobbyPingTimer;

	/// <summary>
	/// Last START_WARNING payload. StartTournamentTimerOnGammonDesk reads it later, and it stays
	/// null until a reminder arrives.
	/// </summary>
	private TournamentReminderRecievedData tReminderData;

	private void Start()
	{
		// Hands this instance to the main AMQP message handler; the methods tagged with
		// AMQPMessageHandler below are this class's message entry points.
		AMQPConnectionManager.Instance.AmqpMessagesMainHandler.RegisterEventsHandler(this, 4);
	}

	private void Update()
	{
		// Pings only while connected. When disconnected the timer is left as it is and resumes
		// from that value.
		if (AMQPConnectionManager.Instance.IsConnected)
		{
			lobbyPingTimer += Time.deltaTime;
			// Example: at 60 frames a second each frame adds about 0.0167, so a ping goes out
			// after about 240 frames.
			if (lobbyPingTimer >= lobbyPingDelay)
			{
				lobbyPingTimer = 0f;
				SendGeneralPing();
			}
		}
	}

	/// <summary>
	/// Requests the hall list, and the reply arrives in TournamentHallPingRecieved. sendData is
	/// copied into the message unchanged.
	/// </summary>
	public void SendTournamentHallPing(bool sendData)
	{
		TournamentPing tournamentPing = new TournamentPing();
		tournamentPing.action_id = TournamentMessagesCodes.PING_T_HALL;
		tournamentPing.user_hash = UserInfo.UserHash;
		tournamentPing.send_data = sendData;
		string message = JsonUtility.ToJson(tournamentPing);
		AMQPConnectionManager.Instance.Publish(AMQPConnectionManager.tournamentIncomingQueue, message);
	}

	/// <summary>
	/// Like the hall ping, but for one tournament's info; the reply comes back through
	/// TournamentPingRecieved.
	/// </summary>
	public void SendTournamentLobbyPing(long tournamentId, bool sendData)
	{
		TournamentPing tournamentPing = new TournamentPing();
		tournamentPing.action_id = TournamentMessagesCodes.PING_T_INFO;
		tournamentPing.user_hash = UserInfo.UserHash;
		tournamentPing.tournament_id = tournamentId;
		tournamentPing.send_data = sendData;
		string message = JsonUtility.ToJson(tournamentPing);
		AMQPConnectionManager.Instance.Publish(AMQPConnectionManager.tournamentIncomingQueue, message);
	}

	/// <summary>
	/// The stage ping also carries the game type and stage id; the reply goes to
	/// TournamentStagePingRecieved.
	/// </summary>
	public void SendStagePing(long tournamentId, long stageId, int gameType, bool sendData)
	{
		TournamentPing tournamentPing = new TournamentPing();
		tournamentPing.game_type = gameType;
		tournamentPing.tournament_id = tournamentId;
		tournamentPing.stage_id = stageId;
		tournamentPing.user_hash = UserInfo.UserHash;
		tournamentPing.action_id = TournamentMessagesCodes.PING_T_STAGE;
		tournamentPing.send_data = sendData;
		string message = JsonUtility.ToJson(tournamentPing);
		AMQPConnectionManager.Instance.Publish(AMQPConnectionManager.tournamentIncomingQueue, message);
	}

	/// <summary>
	/// One request covers both directions: true sends REGISTER and false sends UNREGISTER, and the
	/// reply goes to the matching handler below. The reminder dialogs call this with false to
	/// withdraw from a tournament.
	/// </summary>
	public void RegisterInTournament(long tournament_id, long club_id, bool registration)
	{
		if (registration)
		{
			Debug.Log("TournamentLobbyMessagesHandler.RegisterInTournament() id = " + tournament_id);
		}
		else
		{
			Debug.Log("TournamentLobbyMessagesHandler.UnregisterInTournament() id = " + tournament_id);
		}
		RegisterTournamentMessageData registerTournamentMessageData = new RegisterTournamentMessageData();
		registerTournamentMessageData.action_id = registration ? TournamentMessagesCodes.REGISTER : TournamentMessagesCodes.UNREGISTER;
		registerTournamentMessageData.user_hash = UserInfo.UserHash;
		registerTournamentMessageData.club_id = club_id;
		registerTournamentMessageData.tournament_id = tournament_id;
		string message = JsonUtility.ToJson(registerTournamentMessageData);
		AMQPConnectionManager.Instance.Publish(AMQPConnectionManager.tournamentIncomingQueue, message);
	}

	/// <summary>
	/// Reuses the registration payload with the RE_BUY action; the outcome arrives in
	/// RebuyRecieved.
	/// </summary>
	public void Rebuy(long tournament_id, long club_id)
	{
		Debug.Log("TournamentLobbyMessagesHandler.Rebuy() id = " + tournament_id);
		RegisterTournamentMessageData registerTournamentMessageData = new RegisterTournamentMessageData();
		registerTournamentMessageData.action_id = TournamentMessagesCodes.RE_BUY;
		registerTournamentMessageData.user_hash = UserInfo.UserHash;
		registerTournamentMessageData.club_id = club_id;
		registerTournamentMessageData.tournament_id = tournament_id;
		string message = JsonUtility.ToJson(registerTournamentMessageData);
		AMQPConnectionManager.Instance.Publish(AMQPConnectionManager.tournamentIncomingQueue, message);
	}

	/// <summary>
	/// Needs a MainMenuController in the scene for the loading overlay. The message goes to the
	/// long or the short backgammon queue depending on gameType, and for any other type nothing is
	/// published.
	/// </summary>
	public void JoinGameAsSpectator(TournamentMatch data, int gameType)
	{
		// Clears the saved tournament timer data before entering as an observer.
		GameUtil.SetTimerTournamentData("");
		FindObjectOfType<MainMenuController>().loadingOverlay.Show(LocalizationManager.LangDictionary["Different.EnteringAsObserver"] + "...");
		CreateGameMessageDataShort createGameMessageData = new CreateGameMessageDataShort();
		createGameMessageData.action_id = AMQPMessagesCodes.JOIN_GAME_AS_SPECTATOR;
		createGameMessageData.game_id = data.matchId;
		createGameMessageData.nickname = UserDataManager.Instance.userName;
		createGameMessageData.avatar = UserDataManager.Instance.avatar;
		createGameMessageData.user_hash = UserInfo.UserHash;
		createGameMessageData.user_id = UserDataManager.Instance.id;
		createGameMessageData.currency_code = GameCurrencyCode.TOURNAMENT;
		// The tournament currency is recorded as the last game currency, matching the code put in
		// the message.
		GameUtil.SetLastGameCurrency(GameCurrencyCode.TOURNAMENT);
		string message = JsonUtility.ToJson(createGameMessageData);
		if (gameType == Constants.GameTypes.LONG_BACKGAMMON)
		{
			AMQPConnectionManager.Instance.Publish(AMQPConnectionManager.longBackgammonIncomingQueue, message);
			return;
		}
		if (gameType == Constants.GameTypes.SHORT_BACKGAMMON)
		{
			AMQPConnectionManager.Instance.Publish(AMQPConnectionManager.backgammonIncomingQueue, message);
			return;
		}
	}

	/// <summary>
	/// Keep-alive sent from Update that carries only the action id and the user hash.
	/// </summary>
	private void SendGeneralPing()
	{
		BaseMessageData baseMessageData = new BaseMessageData();
		baseMessageData.action_id = TournamentMessagesCodes.GENERAL_PING;
		baseMessageData.user_hash = UserInfo.UserHash;
		string message = JsonUtility.ToJson(baseMessageData);
		AMQPConnectionManager.Instance.Publish(AMQPConnectionManager.tournamentIncomingQueue, message);
	}

	/// <summary>
	/// This handler and the next five parse the JSON into their payload type. They forward the
	/// content only when success is true and a listener is assigned; otherwise nothing happens.
	/// </summary>
	[AMQPMessageHandler(MessageID = TournamentMessagesCodes.PING_T_HALL)]
	public void TournamentHallPingRecieved(string json)
	{
		TournamentHallMessagesData tournamentHallMessagesData = JsonUtility.FromJson<TournamentHallMessagesData>(json);
		if (tournamentHallMessagesData.success && tournamentHallListRecieved != null)
		{
			tournamentHallListRecieved(tournamentHallMessagesData.content);
		}
	}

	[AMQPMessageHandler(MessageID = TournamentMessagesCodes.UPDATE_T_HALL)]
	public void TournamentHallUpdated(string json)
	{
		TournamentHallMessagesData tournamentHallMessagesData = JsonUtility.FromJson<TournamentHallMessagesData>(json);
		if (tournamentHallMessagesData.success && tournamentHallListUpdated != null)
		{
			tournamentHallListUpdated(tournamentHallMessagesData.content);
		}
	}

	/// <summary>
	/// The ping reply and the pushed update share one callback, so listeners get the same call for
	/// both.
	/// </summary>
	[AMQPMessageHandler(MessageID = TournamentMessagesCodes.PING_T_INFO)]
	public void TournamentPingRecieved(string json)
	{
		TournamentInfoMessageData tournamentInfoMessageData = JsonUtility.FromJson<TournamentInfoMessageData>(json);
		if (tournamentInfoMessageData.success && tournamentInfoUpdated != null)
		{
			tournamentInfoUpdated(tournamentInfoMessageData.content);
		}
	}

	[AMQPMessageHandler(MessageID = TournamentMessagesCodes.UPDATE_T_INFO)]
	public void TournamentLobbyUpdated(string json)
	{
		TournamentInfoMessageData tournamentInfoMessageData = JsonUtility.FromJson<TournamentInfoMessageData>(json);
		if (tournamentInfoMessageData.success && tournamentInfoUpdated != null)
		{
			tournamentInfoUpdated(tournamentInfoMessageData.content);
		}
	}

	/// <summary>
	/// As with tournament info, stage ping replies and stage updates feed the same callback.
	/// </summary>
	[AMQPMessageHandler(MessageID = TournamentMessagesCodes.PING_T_STAGE)]
	public void TournamentStagePingRecieved(string json)
	{
		TournamentStagePingMessageData tournamentStagePingMessageData = JsonUtility.FromJson<TournamentStagePingMessageData>(json);
		if (tournamentStagePingMessageData.success && tournamentStageInfoUpdated != null)
		{
			tournamentStageInfoUpdated(tournamentStagePingMessageData.content);
		}
	}

	[AMQPMessageHandler(MessageID = TournamentMessagesCodes.UPDATE_T_STAGE)]
	public void TournamentTourUpdateRecieved(string json)
	{
		TournamentStagePingMessageData tournamentStagePingMessageData = JsonUtility.FromJson<TournamentStagePingMessageData>(json);
		if (tournamentStagePingMessageData.success && tournamentStageInfoUpdated != null)
		{
			tournamentStageInfoUpdated(tournamentStagePingMessageData.content);
		}
	}

	/// <summary>
	/// On success this shows a popup, raises registerInTournament(false) and refreshes the balance
	/// on a ClubController if one exists. On failure it builds an error text, shows it and raises
	/// registerInTournamentFailed.
	/// </summary>
	[AMQPMessageHandler(MessageID = TournamentMessagesCodes.REGISTER)]
	public void RegistrationInTournamentMessageRecieved(string json)
	{
		TournamentRegisterResponse tournamentRegisterResponse = JsonUtility.FromJson<TournamentRegisterResponse>(json);
		if (tournamentRegisterResponse.success)
		{
			if (showInfoPopup != null)
			{
				showInfoPopup(LocalizationManager.LangDictionary["TournamentRegistration"], LocalizationManager.LangDictionary["SuccessfullyRegistrationInTournament"], 3f, null);
			}
			if (registerInTournament != null)
			{
				registerInTournament(false);
			}
			FindObjectOfType<ClubController>()?.GetBalanceParticipant();
			return;
		}
		// The text starts with a line break. Dictionary messages and the fallback append to it,
		// while TOURNAMENT_IS_SOON replaces it. Example: a code missing from the dictionary, say
		// 1999, gives a newline, the ErrorCode text, a space and 1999.
		string message = "\n";
		// Already registered in a tournament that starts soon: the text names that tournament and
		// gives its ID and start.
		if (tournamentRegisterResponse.code == TournamentMessagesCodes.TOURNAMENT_IS_SOON)
		{
			// The start time is shifted by the server clock offset before formatting. The date
			// string goes on its own line after the ID.
			message = LocalizationManager.LangDictionary["YouAreAlreadyInTournament"] + "\n" + tournamentRegisterResponse.tournament_name + "\n" + LocalizationManager.LangDictionary["TournamentID"] + ": " + tournamentRegisterResponse.tournament_id + "\n" + TournamentUtilit.ConvertUnixTime(tournamentRegisterResponse.tournamentStart + CurrentMillis.TimeDifferencesWithServer).ToString("dd.MM.yyyy -HH:mm");
		}
		else if (RabbitResponseCodesMessage.messages.ContainsKey(tournamentRegisterResponse.code))
		{
			message += RabbitResponseCodesMessage.messages[tournamentRegisterResponse.code];
		}
		else
		{
			message = message + LocalizationManager.LangDictionary["ErrorCode"] + " " + tournamentRegisterResponse.code;
		}
		if (showInfoPopup != null)
		{
			showInfoPopup(LocalizationManager.LangDictionary["Error"], message, 0f, null);
		}
		if (registerInTournamentFailed != null)
		{
			registerInTournamentFailed();
		}
	}

	/// <summary>
	/// The reply is parsed with the stage payload type, but only success and code are read.
	/// </summary>
	[AMQPMessageHandler(MessageID = TournamentMessagesCodes.UNREGISTER)]
	public void UnregistrationInTournamentMessageRecieved(string json)
	{
		TournamentStagePingMessageData tournamentStagePingMessageData = JsonUtility.FromJson<TournamentStagePingMessageData>(json);
		if (tournamentStagePingMessageData.success)
		{
			if (showInfoPopup != null)
			{
				showInfoPopup(LocalizationManager.LangDictionary["TournamentRegistration"], LocalizationManager.LangDictionary["SuccessfullyUnregistrationInTournament"], 3f, null);
			}
			if (registerInTournament != null)
			{
				// True after unregistering, the reverse of the register handler's false.
				registerInTournament(true);
			}
			FindObjectOfType<ClubController>()?.GetBalanceParticipant();
			return;
		}
		// Same error text rules as registration, without the TOURNAMENT_IS_SOON case.
		string message = "\n";
		if (RabbitResponseCodesMessage.messages.ContainsKey(tournamentStagePingMessageData.code))
		{
			message += RabbitResponseCodesMessage.messages[tournamentStagePingMessageData.code];
		}
		else
		{
			message = message + LocalizationManager.LangDictionary["ErrorCode"] + " " + tournamentStagePingMessageData.code;
		}
		if (showInfoPopup != null)
		{
			showInfoPopup(LocalizationManager.LangDictionary["Error"], message, 0f, null);
		}
		if (registerInTournamentFailed != null)
		{
			registerInTournamentFailed();
		}
	}

	/// <summary>
	/// The popup is shown for both outcomes. On success content is a number shown after the Tour
	/// label and the club balance is refreshed. On failure registerInTournamentFailed is raised
	/// before the popup.
	/// </summary>
	[AMQPMessageHandler(MessageID = TournamentMessagesCodes.RE_BUY)]
	public void RebuyRecieved(string json)
	{
		RebuyDoneMessageData rebuyDoneMessageData = JsonUtility.FromJson<RebuyDoneMessageData>(json);
		string title = string.Empty;
		string message = string.Empty;
		if (rebuyDoneMessageData.success)
		{
			title = LocalizationManager.LangDictionary["ReBuy1"];
			message = LocalizationManager.LangDictionary["Congratulations1"] + "!\n" + LocalizationManager.LangDictionary["YouHaveSuccessfullyRegisteredInTheTournament"] + LocalizationManager.LangDictionary["Tour"] + ": " + rebuyDoneMessageData.content;
			FindObjectOfType<ClubController>()?.GetBalanceParticipant();
		}
		else
		{
			title = LocalizationManager.LangDictionary["Error"];
			// ALREADY_REGISTERED and REBUY_PERIOD_ENDED get their own texts, and any other code
			// shows the generic text followed by the code.
			switch (rebuyDoneMessageData.code)
			{
			case TournamentMessagesCodes.ALREADY_REGISTERED:
				message = LocalizationManager.LangDictionary["UserIsAlreadyRegisteredInTheTournament"];
				break;
			case TournamentMessagesCodes.REBUY_PERIOD_ENDED:
				message = LocalizationManager.LangDictionary["RebuyPeriodIsOver"];
				break;
			default:
				message = LocalizationManager.LangDictionary["AnUnexpectedErrorHasOccurred"] + "\n" + LocalizationManager.LangDictionary["ErrorCode"] + ": " + rebuyDoneMessageData.code;
				break;
			}
			if (registerInTournamentFailed != null)
			{
				registerInTournamentFailed();
			}
		}
		if (showInfoPopup != null)
		{
			showInfoPopup(title, message, 0f, null);
		}
	}

	/// <summary>
	/// Precondition: a START_WARNING reply must already have arrived, since this reads
	/// tReminderData. It builds the same timer data as the reminder dialog's timer callback.
	/// </summary>
	public void StartTournamentTimerOnGammonDesk()
	{
		TimerTournamentData timerTournamentData = new TimerTournamentData();
		timerTournamentData.tournamentId = tReminderData.content.tournament_id;
		timerTournamentData.tournamentName = tReminderData.content.tournamentName;
		timerTournamentData.tournamentStart = tReminderData.content.ts_start;
		if (startTournamentGameTimer != null)
		{
			startTournamentGameTimer(timerTournamentData);
		}
	}

	/// <summary>
	/// Flow by inviteNumber. With 1, if the start is still ahead and a game controller's game has
	/// status 0, a confirm dialog opens and the method returns. With 1 and the start passed it
	/// returns silently. A value of 1 with no such game, or any value other than 0, shows a plain
	/// reminder popup. A value of 0 plays a gong and delivers the last reminder.
	/// </summary>
	[AMQPMessageHandler(MessageID = TournamentMessagesCodes.START_WARNING)]
	public void TournamentReminderRecieved(string json)
	{
		TournamentReminderRecievedData tMessageData = JsonUtility.FromJson<TournamentReminderRecievedData>(json);
		// Kept for StartTournamentTimerOnGammonDesk.
		tReminderData = tMessageData;
		// Time left is the start plus the server offset, converted, minus local now; it is
		// negative once the start has passed.
		TimeSpan timeLeft = TournamentUtilit.ConvertUnixTime(tMessageData.content.ts_start + CurrentMillis.TimeDifferencesWithServer) - DateTime.Now;
		// Any of these may be null, and the checks below test each one before use.
		GameController gameController = FindObjectOfType<GameController>();
		ShortBackgammonGameController shortGameController = FindObjectOfType<ShortBackgammonGameController>();
		LongBackgammonGameController longGameController = FindObjectOfType<LongBackgammonGameController>();
		if (tMessageData.content.inviteNumber == 1)
		{
			if (timeLeft <= TimeSpan.Zero)
			{
				return;
			}
			if ((gameController != null && gameController.game.status == 0) || (longGameController != null && longGameController.game.status == 0) || (shortGameController != null && shortGameController.game.status == 0))
			{
				// Rounds to the nearest minute: 4 min 45 s shows 5, and 4 min 30 s shows 4.
				string timeLeftText = $"{(int)timeLeft.TotalMinutes + ((timeLeft.Seconds > 30) ? 1 : 0)}{LocalizationManager.LangDictionary["MinutesShort"]}";
				string message = LocalizationManager.LangDictionary["Tournament"] + ": " + tMessageData.content.tournamentName + "\n" + LocalizationManager.LangDictionary["WillStartIn"] + " " + timeLeftText + "\n" + LocalizationManager.LangDictionary["GameType"] + ": " + ((tMessageData.content.game_type == Constants.GameTypes.LONG_BACKGAMMON) ? LocalizationManager.LangDictionary["Longgammon"] : LocalizationManager.LangDictionary["Backgammon"]) + "\n" + LocalizationManager.LangDictionary["ConfirmParticipationInTheTournament"];
				// The outer dialog gets the remaining seconds as its float, and its two button
				// callbacks each open a follow-up dialog that gets 0. In both follow-ups the first
				// callback unregisters, the second starts the game timer and the third does
				// nothing.
				showTournamentConfirmDialog(message, LocalizationManager.LangDictionary["ContinueCurrentGame"], LocalizationManager.LangDictionary["GoToTournament"], delegate
				{
					showTournamentConfirmDialog(LocalizationManager.LangDictionary["IfContinueCurrentGame"], LocalizationManager.LangDictionary["ContinueToPlay"], LocalizationManager.LangDictionary["GoToTournament"], delegate
					{
						// registration false, so this sends UNREGISTER for the reminded
						// tournament.
						RegisterInTournament(tMessageData.content.tournament_id, tMessageData.content.club_id, false);
					}, delegate
					{
						// Builds timer data from the reminder and hands it to
						// startTournamentGameTimer.
						TimerTournamentData timerTournamentData = new TimerTournamentData();
						timerTournamentData.tournamentId = tMessageData.content.tournament_id;
						timerTournamentData.tournamentName = tMessageData.content.tournamentName;
						timerTournamentData.tournamentStart = tMessageData.content.ts_start;
						if (startTournamentGameTimer != null)
						{
							startTournamentGameTimer(timerTournamentData);
						}
					}, delegate
					{
					}, 0f, LocalizationManager.LangDictionary["TimeBeforeTournamentStart"] + ": ");
				}, delegate
				{
					showTournamentConfirmDialog(LocalizationManager.LangDictionary["IfEndCurrentGame"], LocalizationManager.LangDictionary["ContinueToPlay"], LocalizationManager.LangDictionary["GoToTournament"], delegate
					{
						RegisterInTournament(tMessageData.content.tournament_id, tMessageData.content.club_id, false);
					}, delegate
					{
						TimerTournamentData timerTournamentData = new TimerTournamentData();
						timerTournamentData.tournamentId = tMessageData.content.tournament_id;
						timerTournamentData.tournamentName = tMessageData.content.tournamentName;
						timerTournamentData.tournamentStart = tMessageData.content.ts_start;
						if (startTournamentGameTimer != null)
						{
							startTournamentGameTimer(timerTournamentData);
						}
					}, delegate
					{
					}, 0f, LocalizationManager.LangDictionary["TimeBeforeTournamentStart"] + ": ");
				}, delegate
				{
				}, (float)timeLeft.TotalSeconds, LocalizationManager.LangDictionary["TimeBeforeTournamentStart"] + ": ");
				// Returns so the plain reminder popup below is not also shown.
				return;
			}
		}
		// Final reminder: the gong plays, then the reminder goes to a game-over popup that is
		// still animating, or straight to tournamentLastReminder if there is none.
		if (tMessageData.content.inviteNumber == 0)
		{
			FindObjectOfType<SoundSheduler>()?.PlayGong();
			// Checked in the order long, short, then the other game controller, and only the first
			// match receives the data.
			if (longGameController != null && longGameController.uiController.playerWinPopup.gameObject.activeInHierarchy && !longGameController.uiController.playerWinPopup.animationDone)
			{
				PlayerWinPopup playerWinPopup = longGameController.uiController.playerWinPopup;
				// Set, not added: a popup reused for the next game (a rematch) raises only the latest
				// reminder, once.
				playerWinPopup.tournamentLastReminder = tournamentLastReminder;
				// Stage 1 uses the tournament start, and later stages use their own stage start.
				playerWinPopup.ts_start = (tMessageData.content.stage != 1) ? tMessageData.content.stageStartTime : tMessageData.content.ts_start;
				playerWinPopup.tournamentName = tMessageData.content.tournamentName;
			}
			else if (shortGameController != null && shortGameController.uiController.playerWinPopup.gameObject.activeInHierarchy && !shortGameController.uiController.playerWinPopup.animationDone)
			{
				PlayerWinPopup playerWinPopup = shortGameController.uiController.playerWinPopup;
				playerWinPopup.tournamentLastReminder = tournamentLastReminder;
				playerWinPopup.ts_start = (tMessageData.content.stage != 1) ? tMessageData.content.stageStartTime : tMessageData.content.ts_start;
				playerWinPopup.tournamentName = tMessageData.content.tournamentName;
			}
			else if (gameController != null && gameController.ui.gameOverPopup.gameObject.activeInHierarchy && (!gameController.ui.gameOverPopup.firstTransitionDone || !gameController.ui.gameOverPopup.secondTransitionDone))
			{
				GameOverPopup gameOverPopup = gameController.ui.gameOverPopup;
				gameOverPopup.tournamentLastReminder = tournamentLastReminder;
				gameOverPopup.ts_start = (tMessageData.content.stage != 1) ? tMessageData.content.stageStartTime : tMessageData.content.ts_start;
				gameOverPopup.tournamentName = tMessageData.content.tournamentName;
			}
			else
			{
				// No popup is pending, so the callback is raised now.
				if (tournamentLastReminder != null)
				{
					long startTime = (tMessageData.content.stage != 1) ? tMessageData.content.stageStartTime : tMessageData.content.ts_start;
					tournamentLastReminder(startTime, tMessageData.content.tournamentName);
				}
			}
		}
		else
		{
			// Any inviteNumber other than 0 ends here, including 1 when no matching game was
			// found.
			if (showInfoPopup != null)
			{
				string title = LocalizationManager.LangDictionary["Reminder"];
				string timeLeftText;
				// Under an hour shows minutes only, except at 59 minutes, where rounding up would
				// give 60. Example: 12 min 40 s shows 13. Otherwise it shows hours and minutes: 0
				// h 59 min 40 s becomes 1 h 0 min, and 2 h 5 min 50 s becomes 2 h 6 min.
				if ((int)timeLeft.TotalHours == 0 && timeLeft.Minutes != 59)
				{
					timeLeftText = $"{timeLeft.Minutes + ((timeLeft.Seconds > 30) ? 1 : 0)}{LocalizationManager.LangDictionary["MinutesShort"]}";
				}
				else
				{
					int hours = (int)timeLeft.TotalHours;
					int minutes = timeLeft.Minutes;
					if (timeLeft.Minutes == 59 && timeLeft.Seconds > 30)
					{
						hours++;
						minutes = 0;
					}
					else if (timeLeft.Seconds > 30)
					{
						minutes++;
					}
					timeLeftText = $"{hours}{LocalizationManager.LangDictionary["HoursShort"]}{minutes}{LocalizationManager.LangDictionary["MinutesShort"]}";
				}
				string message = LocalizationManager.LangDictionary["Tournament"] + ": " + tMessageData.content.tournamentName + "\n" + LocalizationManager.LangDictionary["WillStartIn"] + " " + timeLeftText;
				showInfoPopup(title, message, 0f, null);
			}
			return;
		}
	}

	[AMQPMessageHandler(MessageID = TournamentMessagesCodes.INVITE_GAME)]
	public void TournamentInvitationRecieved(string json)
	{
		// Stores the currency, then for short or long backgammon stores the match points and game
		// id, switches to landscape and loads that game's scene. For other game types only the
		// currency is stored.
		TournamentInvitationRecievedData tournamentInvitationRecievedData = JsonUtility.FromJson<TournamentInvitationRecievedData>(json);
		GameUtil.SetLastGameCurrency(tournamentInvitationRecievedData.content.currency);
		if (tournamentInvitationRecievedData.content.game_type == Constants.GameTypes.SHORT_BACKGAMMON)
		{
			GameUtil.SetSBMatchPoints(tournamentInvitationRecievedData.content.matchPoints);
			// The game id is saved as a string under a per-game-type key and written out with Save
			// before the scene changes.
			PlayerPrefs.SetString("lastShortBackgammonGameId", tournamentInvitationRecievedData.content.game_id.ToString());
			PlayerPrefs.Save();
			ScreenOrientationManager.SetLandscapeOrientation();
			SceneManager.LoadScene("ShortBackgammonGameScene");
		}
		else if (tournamentInvitationRecievedData.content.game_type == Constants.GameTypes.LONG_BACKGAMMON)
		{
			GameUtil.SetLBMatchPoints(tournamentInvitationRecievedData.content.matchPoints);
			PlayerPrefs.SetString("lastLongBackgammonGameId", tournamentInvitationRecievedData.content.game_id.ToString());
			PlayerPrefs.Save();
			ScreenOrientationManager.SetLandscapeOrientation();
			SceneManager.LoadScene("LongBackgammonGameScene");
		}
	}

	[AMQPMessageHandler(MessageID = TournamentMessagesCodes.TRANSITION_NEXT_STAGE)]
	public void TransitionToNextStage(string json)
	{
		// The callback runs whenever it is assigned, but the popup appears only when a
		// MainMenuController is present.
		TournamentReminderRecievedData tournamentReminderRecievedData = JsonUtility.FromJson<TournamentReminderRecievedData>(json);
		if (transitionNextStageRecieved != null)
		{
			transitionNextStageRecieved(tournamentReminderRecievedData);
		}
		if (FindObjectOfType<MainMenuController>() != null && showInfoPopup != null)
		{
			string title = LocalizationManager.LangDictionary["Congratulations1"];
			string message = LocalizationManager.LangDictionary["Tournament"] + ": " + tournamentReminderRecievedData.content.tournamentName + "\n" + LocalizationManager.LangDictionary["AsAResultOfTheDraw,YouAutomaticallyAdvanceToTheNextTour"] + "!\n" + LocalizationManager.LangDictionary["Tour"] + ": " + tournamentReminderRecievedData.content.stageId;
			showInfoPopup(title, message, 0f, null);
		}
	}

	[AMQPMessageHandler(MessageID = TournamentMessagesCodes.DEFER_TOURNAMENT)]
	public void TournamentDelay(string json)
	{
		TournamentReminderRecievedData tournamentReminderRecievedData = JsonUtility.FromJson<TournamentReminderRecievedData>(json);
		// As in the reminder, the delayed start time is shifted by the server clock offset.
		DateTime dateTime = TournamentUtilit.ConvertUnixTime(tournamentReminderRecievedData.content.ts_start + CurrentMillis.TimeDifferencesWithServer);
		if (showInfoPopup != null)
		{
			string title = LocalizationManager.LangDictionary["Attention"] + "!";
			// The date uses the dd.MM.yyyy pattern and the time uses the culture's long time
			// pattern "T".
			string message = LocalizationManager.LangDictionary["Tournament"] + ": " + tournamentReminderRecievedData.content.tournamentName + "\nID : " + tournamentReminderRecievedData.content.tournament_id + "\n" + LocalizationManager.LangDictionary["StartTimeIsDelayed"] + "\n" + LocalizationManager.LangDictionary["TournamentWillStartAt"] + ": " + dateTime.ToString("dd.MM.yyyy") + "\n" + LocalizationManager.LangDictionary["At"] + dateTime.ToString("T");
			showInfoPopup(title, message, 0f, null);
		}
	}

	[AMQPMessageHandler(MessageID = TournamentMessagesCodes.CANCEL_TOURNAMENT)]
	public void TournamentCancel(string json)
	{
		// The cancellation text needs only the name and ID from the payload.
		TournamentReminderRecievedData tournamentReminderRecievedData = JsonUtility.FromJson<TournamentReminderRecievedData>(json);
		if (showInfoPopup != null)
		{
			string title = LocalizationManager.LangDictionary["Attention"] + "!";
			string message = LocalizationManager.LangDictionary["Tournament"] + ": " + tournamentReminderRecievedData.content.tournamentName + "\nID : " + tournamentReminderRecievedData.content.tournament_id + "\n" + LocalizationManager.LangDictionary["сanceled.NotEnoughParticipants"];
			showInfoPopup(title, message, 0f, null);
		}
	}

	[AMQPMessageHandler(MessageID = TournamentMessagesCodes.WIN_TOURNAMENT)]
	public void TournamentWinMessageRecieved(string json)
	{
		WinMessageData data = JsonUtility.FromJson<WinMessageData>(json);
		// In a backgammon game scene, places 1 and 2 go to showPrizePopup and other places store
		// the raw JSON through GameUtil. Outside a game the prize popup controller shows the
		// result at once.
		if (FindObjectOfType<ShortBackgammonGameController>() != null || FindObjectOfType<LongBackgammonGameController>() != null || FindObjectOfType<ShortBackgammonGameController>() != null)
		{
			if (data.content.placeNumber == 1 || data.content.placeNumber == 2)
			{
				if (showPrizePopup != null)
				{
					showPrizePopup(data);
				}
			}
			else
			{
				GameUtil.SetWinMessageData(json);
			}
		}
		else
		{
			PopupsController.GetPopup<TournamentPrizePopupController>().ShowPopup(data);
		}
	}

	[AMQPMessageHandler(MessageID = TournamentMessagesCodes.STAGE_FINISHED)]
	public void TournamentStageFinished(string json)
	{
		RebuyStartedInfo data = JsonUtility.FromJson<RebuyStartedInfo>(json);
		// In a game the rebuy content goes to rebuyTimerStart; otherwise an info popup is built.
		if (FindObjectOfType<ShortBackgammonGameController>() != null || FindObjectOfType<LongBackgammonGameController>() != null || FindObjectOfType<ShortBackgammonGameController>() != null)
		{
			if (rebuyTimerStart != null)
			{
				rebuyTimerStart(data.content);
			}
			return;
		}
		string message = LocalizationManager.LangDictionary["Tournament"] + ": " + data.content.tournamentName + "\n" + data.content.finishedStageId + " " + LocalizationManager.LangDictionary["TourIsOver"] + "\n";
		// A cost of 0 means no rebuy, so the text announces the next tour. Otherwise everyone is
		// told the rebuy period has started, and losers also see the cost.
		if (data.content.costReBuy != 0)
		{
			message = data.content.playerLose ? (message + LocalizationManager.LangDictionary["RebuyPeriodStarted30s"] + "\n" + LocalizationManager.LangDictionary["ReBuyCost"] + ": " + data.content.costReBuy) : (message + LocalizationManager.LangDictionary["RebuyPeriodStarted30s"]);
		}
		else
		{
			message += LocalizationManager.LangDictionary["After30Seconds,ANewTourWillBbegin"];
		}
		PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Notification"], message);
	}
}
