/*
 * Drives the client side of one long-backgammon game, for a seated player or a spectator: it joins
 * the game on start, applies each state snapshot the server sends, and turns local clicks into
 * game messages. UpdateGameState is the hub. It drops stale snapshots, replaces the stored game,
 * and redraws the board, dice, doubling cube and pip counts. It then branches on Active, Ended or
 * Canceled to drive timers, doubling and revenge dialogs, and result popups. The move helpers read
 * the availableMoves lists on the stored board and are scheduled with Invoke after an update.
 * Timers turn the local clock into server time through serverTimeDiff, and the current game id
 * lives in PlayerPrefs, which Start, StartRevengeGame and LeaveGame read or rewrite.
 */
using System;
using System.Collections.Generic;


using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using LongBackgammon;

using ShortBackgammon;

namespace LongBackgammon
{
	/// <summary>
	/// Fields such as uiController, board, diceController, rngController, gameId, selectedChip and
	/// the disconnect flags are not declared here and come from BackgammonGameController; this
	/// class adds the long-variant rules and views on top of them.
	/// </summary>
	public class LongBackgammonGameController : BackgammonGameController
	{

		#region For Spectators
		/// <summary>
		/// Set once the board views and chips are built in UpdateGameState; StartRevengeGame leaves
		/// it set, so a revenge game reuses the same views.
		/// </summary>
		public bool boardWasInit;
		/// <summary>
		/// Guards the one-time fill of both player panels; StartRevengeGame clears it so the next
		/// game's participants are shown.
		/// </summary>
		public bool usersInfoSet;
		/// <summary>
		/// PlayerPrefs key for the game the local user plays; Start prefers it over the spectator
		/// key, and ending, cancelling or leaving the game clears it.
		/// </summary>
		public const string LAST_LONG_BACKGAMMON_GAME_ID_KEY = "lastLongBackgammonGameId";
		/// <summary>
		/// PlayerPrefs key for a watched game; Start reads it only when the player key is empty.
		/// </summary>
		public const string LAST_LONG_BACKGAMMON_SPECTATOR_GAME_ID_KEY = "lastLongBackgammonSpectatorGameId";
		#endregion

		/// <summary>
		/// Receives a back-reference to this controller in Start, before any chip can be dragged.
		/// </summary>
		public ChipMoveController chipMoveController;
		/// <summary>
		/// Holds the latest accepted server snapshot; UpdateGameState swaps in each newer one, and
		/// most properties below read from it.
		/// </summary>
		public LongBackgammonGame game = new LongBackgammonGame();

		/// <summary>
		/// Local clock minus server clock in milliseconds, refreshed on every accepted snapshot;
		/// CurrentMillis.Millis minus this value is the estimate of server time used by the timers.
		/// </summary>
		long serverTimeDiff = 0;
		/// <summary>
		/// Server time of the newest snapshot applied so far; snapshots older than this are
		/// dropped.
		/// </summary>
		long lastMessageTime = 0;

		/// <summary>
		/// Makes the tournament hall setup run on the first snapshot only.
		/// </summary>
		bool tournamentHallActivatorSwitched = false;

		public override string IncomingQueue { get { return AMQPConnectionManager.longBackgammonIncomingQueue; } }
		public override bool GameIsActive { get { return game != null && game.status == GameStatus.Active; } }
		
		public override string FirstPlayerRngHash { get { return game.firstPlayerRngHash; } }
		public override string SecondPlayerRngHash { get { return game.secondPlayerRngHash; } }
		/// <summary>
		/// The initiator is the first player and moves the White chips; a spectator is never the
		/// initiator.
		/// </summary>
		public override bool LocalPlayerInitiator { get { return game.initiatorId == UserDataManager.Instance.id; } }
		public override bool LocalPlayerIsMoving
		{
			get
			{
				// True when the moving seat matches the local seat; for a spectator this yields
				// !firstPlayerIsMoving, so callers pair it with LocalPlayerInGame.
				return (game.firstPlayerIsMoving && LocalPlayerInitiator)
				      || (!game.firstPlayerIsMoving && !LocalPlayerInitiator);
			}
		}
		
		#region For spectators
		public bool LocalPlayerIsSpectator
		{
			get
			{
				// Scans the gamers for the local id; with no gamers listed the result stays true.
				List<Participant> gamers = game.GetGamers();
				bool result = true;
				
				
				for (int i = 0; i < gamers.Count; ++i)
				{
					if (UserDataManager.Instance.id == gamers[i].user_id)
					{
						result = false;
						break;
					}
				}

				return result;
			}
			
		}
		#endregion
		public override bool LocalPlayerInGame
		{
			get
			{
				// No participant record counts as not in game, as does a record whose gamer flag
				// is false.
				Participant participant = game.GetLocalParticipant();
				
				if (participant == null)
				{
					return false;
				}

				return participant.gamer;
			}
		}

		void Start()
		{
			// A timer-tournament record starts the tournament countdown before the rest of the
			// setup.
			TimerTournamentData timerTournament = GameUtil.GetTimerTournamentData();
			if (timerTournament != null)
			{
				uiController.tGameTimer.StartTimer(timerTournament);
			}
			chipMoveController.gameController = this;
			#region For spectators
			string currentGameId = PlayerPrefs.GetString(LAST_LONG_BACKGAMMON_GAME_ID_KEY);
			string currentSpectatorGameId = PlayerPrefs.GetString(LAST_LONG_BACKGAMMON_SPECTATOR_GAME_ID_KEY);

			// The player's key wins over the spectator's; if both are empty, Int64.Parse throws a
			// FormatException and the rest of Start does not run.
			gameId = Int64.Parse(string.IsNullOrEmpty(currentGameId) ? currentSpectatorGameId : currentGameId);
			uiController.CurrentGameId = gameId.ToString();
			#endregion

			// The second argument is true when the last game used match points.
			uiController.boardsController.SetupCurrencyImages(GameUtil.GetLastGameCurrency(), GameUtil.GetLBMatchPoints() != 0, true);
			GameSalt gameSalt = new GameSalt();
			// The salt is stored per game id as JSON; with no entry a fresh GameSalt is used,
			// whose id then differs from any parsed one.
			string gameSaltJson = PlayerPrefs.GetString("gameSalt", "");
			if (!String.IsNullOrEmpty(gameSaltJson))
			{
				gameSalt = JsonUtility.FromJson<GameSalt>(gameSaltJson);
			}
			string salt = gameSalt.salt;

			// Reconnecting to the same game reuses the stored salt; a new game id, including the
			// one saved by StartRevengeGame, gets a new salt from GenSalt(32), saved at once so a
			// restart finds it.
			if (gameSalt.gameId != gameId)
			{
				gameSalt.salt = salt = RngController.GenSalt(32);
				gameSalt.gameId = gameId;

				PlayerPrefs.SetString("gameSalt", JsonUtility.ToJson(gameSalt));
				PlayerPrefs.Save();
			}
			// Announces the local connection to the server and passes the salt with it.
			SendGameMessage((int)GameMessageCode.LONG_BACKGAMMON_PLAYER_CONNECTED, salt);
			// Start runs again for a rematch, so the listeners are added once only.
			uiController.DoubleButton.onClick.RemoveListener(DoubleButtonAction);
			uiController.DoubleButtonNew.onClick.RemoveListener(DoubleButtonAction);
			uiController.DoubleButton.onClick.AddListener(DoubleButtonAction);
			uiController.DoubleButtonNew.onClick.AddListener(DoubleButtonAction);
		}

		/// <summary>
		/// Spectators only get a quit confirmation; seated players get a give-up dialog whose loss
		/// factor and wording depend on whether a match is being played.
		/// </summary>
		public void ExitButtonAction()
		{
			uiController.HideIngameMenu();
			if (!LocalPlayerInGame)
			{	
				uiController.ShowConfirmDialog(LocalizationManager.LangDictionary["Profile.Exit"], LocalizationManager.LangDictionary["Different.ShureGoOut"], () => { SendGameMessage((int)GameMessageCode.LONG_BACKGAMMON_LOCAL_PLAYER_SPECTATOR_QUIT_REQUEST, ""); });
				return;
			}
			string additionalMessage = "\n" + LocalizationManager.LangDictionary["Different.MatchDefeat"];
			
			int lossFactor = 1;

			// Under the Jacoby rule with the cube still at 1 the loss factor stays 1; otherwise
			// GameUtil works it out from the game and the local seat.
			if (!game.jacobyRule || game.rateFactor != 1)
			{
				lossFactor = GameUtil.GetPlayerLossFactor(game, LocalPlayerInitiator);
			}
            string strFactor = "";

			// Factors 2 and 3 pick the Mars and Coke labels.
			if (lossFactor == 2)
			{
                strFactor += LocalizationManager.LangDictionary["Different.Mars"];
            }
			else if (lossFactor == 3)
			{
                strFactor += LocalizationManager.LangDictionary["Different.Coke"];
            }
			
			// maxPoints 0 marks a single money game; any other value is a match, here and
			// throughout this class.
			if (game.matchData.maxPoints == 0)
			{
				FindObjectOfType<UIController>().gamePopupController.ShowGiveUpConfirmDialog(LocalizationManager.LangDictionary["Profile.Exit"], LocalizationManager.LangDictionary["Different.ShureGiveUp"] + additionalMessage, lossFactor, () => { SendGameMessage((int)GameMessageCode.LONG_BACKGAMMON_LOCAL_PLAYER_SURRENDERED, ""); });
			}
			else
			{
				// In a match the popup offers two paths: give up this game (empty payload) or,
				// after a second confirmation, give up the whole match (payload "match").
				FindObjectOfType<UIController>().ShowMatchGaveUpPopup(() => { SendGameMessage((int)GameMessageCode.LONG_BACKGAMMON_LOCAL_PLAYER_SURRENDERED, ""); }, () => { FindObjectOfType<UIController>().ShowConfirmDialog(LocalizationManager.LangDictionary["Profile.Exit"], LocalizationManager.LangDictionary["Different.ShureGiveUp"] + "\n" + LocalizationManager.LangDictionary["Different.MatchDefeat"] + LocalizationManager.LangDictionary["Different.MatchDefeat2"], () => { SendGameMessage((int)GameMessageCode.LONG_BACKGAMMON_LOCAL_PLAYER_SURRENDERED, "match"); }); });
			}

		}

		/// <summary>
		/// The flag tells the menu scene to show the decline popup, and deleting the key keeps the
		/// next Start from reading this game's id.
		/// </summary>
		public override void PlayerDeclined()
		{
			MenuPopupsController.showPlayerDeclineGamePopup = true;

			PlayerPrefs.DeleteKey(LAST_LONG_BACKGAMMON_GAME_ID_KEY);

			SceneManager.LoadScene("menu");
		}

		/// <summary>
		/// Until the assignment this.game = game, the parameter holds the new snapshot and
		/// this.game the old one; LocalPlayerInitiator, LocalPlayerInGame and LocalPlayerIsMoving
		/// read the field, so above that point they reflect the previous snapshot.
		/// </summary>
		public void UpdateGameState(LongBackgammonGame game)
		{// Тут действия происходят основываясь на текущем статусе в игре
		    if (game.gameState == "FirstMoveDiceGeneration")
		    {
		        // Sets the last sent index one below the current generation index, so
		        // ShowRngSlider accepts that index again.
		        BackgammonRngController.LastSendedHashRngIndex = game.rngGenIndex - 1;
		    }

            // Runs once per controller: points the hall activator at the tournament and the local
            // club, or turns off the return to the hall for a non-tournament game.
            if (!tournamentHallActivatorSwitched)
			{
				tournamentHallActivatorSwitched = true;

				TournamentHallActivator hallActivator = FindObjectOfType<TournamentHallActivator>();

				if (hallActivator != null)
				{
					if (game.tournamentData.tournamentId == 0)
					{
						hallActivator.goToTournamentHall = false;
					}
					else
					{
						hallActivator.goToTournamentHall = true;
						hallActivator.tournament_id = game.tournamentData.tournamentId;
						hallActivator.club_id = game.GetLocalParticipant().club_id;
					}
				}
			}

			// Only strictly older snapshots are dropped, and this happens before any view changes;
			// equal timestamps still pass.
			if (game.currentServerTime < lastMessageTime)
			{// Обнуляем сообщения в случае "просрочки"
				Logger.Log("Return because old message", game.game_id);
				return;
			}
			lastMessageTime = game.currentServerTime;
			// A disconnect recorded by LocalPlayerDisconnected is reported as a reconnection once
			// a newer snapshot arrives.
			if (localPlayerDisconnected)
			{// Сообщаем серверу о вступлении игрока
				LocalPlayerConnected();
			}

			// A finished game inside a match shows the game winner and running score and refreshes
			// both panels, then returns before the stored game is replaced or anything else is
			// redrawn.
			if (game.status == GameStatus.Active && game.gameState == "MatchGameEnded")
			{// Выводим результат отдельной сыгранной партии
				string playerName = "";
				string playerAvatar = "";
				// If no participant matches winnerId, the name and avatar stay empty strings.
				foreach (Participant p in game.participants)
				{
					if (p.user_id == game.winnerId)
					{
						playerName = p.nickname;
						playerAvatar = p.avatar;
					}
				}
				string playerScore = playerName + "\n" + LocalizationManager.LangDictionary["Wins"] + " " + game.matchData.winPoints + " points.\n" + LocalizationManager.LangDictionary["SCORE"] + " " + game.matchData.firstPlayerPoints + ":" + game.matchData.secondPlayerPoints;

				uiController.ShowWinMatchGamePopup(playerScore, playerAvatar, game);
				// The call with false gets the local player's own record and the call with true
				// gets the opponent's; spectators see the initiator in the local player's place.
				uiController.boardsController.UpdatePlayerInfo(LocalPlayerInitiator || !LocalPlayerInGame ? game.GetInitiatorParticipant() : game.GetJoinParticipant(), false, game.matchData, game.maxRateFactor, game);
				uiController.boardsController.UpdatePlayerInfo(LocalPlayerInitiator || !LocalPlayerInGame ? game.GetJoinParticipant() : game.GetInitiatorParticipant(), true, game.matchData, game.maxRateFactor, game);
				return;
			}

			if (game.tournamentData.tournamentId == 0)
			{
				// Money games show the current stake, e.g. startRate 100 with rateFactor 4 shows
				// 400; match games show startRate unchanged; tournaments show their name instead.
				uiController.boardsController.SetRate((game.matchData.maxPoints == 0 ? game.startRate * game.rateFactor : game.startRate).ToString());
			}
			else
			{
				uiController.SetTournamentName(game.tournamentData.tournamentName);
			}

			#region For Spectators
			uiController.SpectatorsCount = game.GetSpectators().Count;
			#endregion 
			
			// Compares the old stored snapshot with the new one: when the turn passes to the other
			// player, the time bank may be offered again.
			if (this.game.firstPlayerIsMoving != game.firstPlayerIsMoving)
			{
				timeBankUsed = false;// использование тайм-банка
			}

			// Kept for the revenge and cancel branches, which react to the state this snapshot
			// replaces.
			string previousState = this.game.gameState;

			this.game = game;
			
			// The cube appears once doubled. While a doubling offer is pending it keeps its place;
			// otherwise it goes to the middle after an automatic double, or else to the side of
			// the player who did not double last. Example: lastDoubleByFirstPlayer true selects
			// the joiner's side, which is the bottom only for the seated joiner.
			if (game.rateFactor > 1)
			{
				uiController.doubleDice.gameObject.SetActive(true);
				uiController.doubleDice.SetValue(game.rateFactor);
				if (game.gameState != "FirstPlayerDoubling" && game.gameState != "SecondPlayerDoubling")
				{
					RectTransform targetTransform = uiController.middleDoubleDicePosition;
					if (!game.autoDoubleWasUsed)
					{
						bool firstPlayerIsDoubleInitiator = !game.lastDoubleByFirstPlayer;
						RectTransform firstPlayerPosition = LocalPlayerInitiator || !LocalPlayerInGame ? uiController.bottomDoubleDicePosition : uiController.topDoubleDicePosition;
						RectTransform secondPlayerPosition = LocalPlayerInitiator || !LocalPlayerInGame ? uiController.topDoubleDicePosition : uiController.bottomDoubleDicePosition;
						targetTransform = firstPlayerIsDoubleInitiator ? firstPlayerPosition : secondPlayerPosition;
					}
					
					uiController.doubleDice.SetPosition(targetTransform);
				}
			}
			else if (uiController.doubleDice.gameObject.activeInHierarchy && game.rateFactor == 1)
			{
				uiController.doubleDice.Reset(uiController.middleDoubleDicePosition);
			}

			// The panels are filled only once both sides are known, i.e. outside the waiting and
			// confirmation states.
			if (!usersInfoSet && game.gameState != "OpponentWaiting" && game.gameState != "OpponentConfirmation")
			{
				usersInfoSet = true;
				uiController.boardsController.UpdatePlayerInfo(LocalPlayerInitiator || !LocalPlayerInGame ? game.GetInitiatorParticipant() : game.GetJoinParticipant(), false, game.matchData, game.maxRateFactor, game);
				uiController.boardsController.UpdatePlayerInfo(LocalPlayerInitiator || !LocalPlayerInGame ? game.GetJoinParticipant() : game.GetInitiatorParticipant(), true, game.matchData, game.maxRateFactor, game);
			}

			if (!boardWasInit)
			{// Когда подключился оппонент и т.д. Начинаем расставлять фишки на доске, справа дискарды
				boardWasInit = true;

				// Only the seated joiner sees the board flipped horizontally; the initiator and
				// spectators share one orientation, and SetupDiscardSlots gets true for them.
				bool inverseHorizontal = LocalPlayerInGame && !LocalPlayerInitiator;

				board.SetupDiscardSlots(LocalPlayerInitiator || !LocalPlayerInGame);
				board.SetupCellsViews(inverseHorizontal);
				board.CreateChips();

				#region For Spectators
				if (!LocalPlayerInGame)
				{
					uiController.SetupSpectatorUI();
				}
				#endregion
			}

			// Example: local clock 10,000 ms and server time 9,400 ms give 600; a later local
			// reading of 12,000 becomes server time 11,400 in the timer code.
			serverTimeDiff = CurrentMillis.Millis - game.currentServerTime; 
			
			diceController.UpdateDiceView(game, LocalPlayerInitiator);// Отображение значения костей
			board.UpdateBoardView(game.boardData.chipsData, game.boardData.cellsData);//Обновление доски (удаляем все фишки и наставляем по новой)
			// Clearing the guard after the redraw lets StartAutoDiscard run once for this
			// snapshot.
			autoDiscardInProccess = false;
			CalculatePips();// Подсчет "пипсов"		
		
			if (LocalPlayerInGame)
			{// Если мы в игре, то показываем, что оппонент подключился
				CheckOpponentConnection();
			}
			else
			{
				// Spectators watch both gamers, since neither of them is the opponent.
				CheckGamersConnection();
			}
			
			if (game.status == GameStatus.Active)
			{
				// None of the active-game UI below runs while the local participant is marked
				// disconnected.
				if (!game.GetLocalParticipant().connected)
				{
					return;
				}
				// Both players' salts joined together become the RNG salt for this game.
				RngController.GameRngSalt = game.firstPlayerSalt + game.secondPlayerSalt;

				bool isTournamentGame = game.tournamentData.tournamentId != 0;
				// The waiting-for-opponent message is never shown in tournaments.
				uiController.SetPlayerWaitingMessage(!isTournamentGame && game.gameState == "OpponentWaiting");
				
				if (isTournamentGame && LocalPlayerInGame)
				{
					if (game.gameState == "OpponentWaiting" || game.gameState == "FirstMoveDiceGeneration")
					{
						uiController.ShowTouranametWelcomePopup(game);
					}
				}
				
				//Если оппонент не отправил confirmation (за проигрыш, за победу, за экстра ходы)
				if (game.gameState == "OpponentConfirmation")
				{
					SetPlayerConfirmationUI();
				}
				else
				{
					uiController.HideRemotePlayerConfirmationPopup();
					uiController.HideRemotePlayerConfirmationWaitingPopup();
				}

				// The move timer runs only in PlayerMove and stays hidden while the opponent's
				// disconnect timer is shown.
				bool showMoveTimer = game.gameState == "PlayerMove";
				if (opponentWasDisconnected)
				{// оппонент отсоединился, мы скрываем таймер хода, чтобы у оппонента было время
					showMoveTimer = false;
				}
				if (showMoveTimer)
				{// При наличии таймера хода показываем
					UpdateMoveTimer();
				}
				else
				{// и херим её
					HideMoveTimer();
				}

				#region Doubling
                // The seated player must answer when the other seat doubles; the waiting popup is
                // shown to the player who offered and to spectators for either side's offer.
                bool needAcceptPlayerDoubling = (LocalPlayerInitiator && game.gameState == "SecondPlayerDoubling" || !LocalPlayerInitiator && game.gameState == "FirstPlayerDoubling") && LocalPlayerInGame;
                bool waitForDoublingAccept = (LocalPlayerInitiator || !LocalPlayerInGame) && game.gameState == "FirstPlayerDoubling" || (!LocalPlayerInitiator || !LocalPlayerInGame) && game.gameState == "SecondPlayerDoubling";

				if (needAcceptPlayerDoubling)
				{
                    string message = LocalizationManager.LangDictionary["Different.OpponentDoubles"];
					// The new stake shown is twice the current one, e.g. startRate 50 with
					// rateFactor 2 gives 200; match games show no amount.
					string betMessageAdditional = (game.matchData.maxPoints == 0 ? LocalizationManager.LangDictionary["Different.NewBet"] + ": " + (game.startRate * (game.rateFactor * 2)) : "") ;

					string hurryMessage = LocalizationManager.LangDictionary["Different.AcceptDoubling"] + "?";
					string playerMayRefuse = "(" + LocalizationManager.LangDictionary["Different.RefuseToDouble"] + ")";
					string finalMessage = String.Format("{0}\n{1}\n{2}\n{3}", message, betMessageAdditional, hurryMessage, playerMayRefuse);
					// The beaver is offered only if the rule is on, it has not been used, and four
					// times the factor stays within maxRateFactor: rateFactor 2 with max 8 gives
					// 8, allowed; with max 4 it is not.
					bool beaverIsAvailable = game.beaverRule && !game.beaverWasUsed && !(game.rateFactor * 4 > game.maxRateFactor);
					bool isMultiMatchGame = game.matchData.maxPoints != 0;
					// Match games pass the doubled factor as the bet, money games the doubled
					// stake.
					float bet = isMultiMatchGame ? game.rateFactor * 2 : game.startRate * (game.rateFactor * 2);
					uiController.ShowDoublingConfirmDialog(LocalizationManager.LangDictionary["Doubling"], finalMessage, bet, DoubleRateConfirm, isMultiMatchGame, DoubleRateDecline, 20, beaverIsAvailable, RedoubleRequest);
				}

				if (waitForDoublingAccept)
				{
					uiController.ShowDoublingWaitingPopup();
				}
				else
				{
					uiController.HideDoublingWaitingPopup();
				}
				#endregion

				// Once both players' RNG hashes are set and local numbers exist, the local numbers
				// are sent.
				string opponentHash = LocalPlayerInitiator ? game.secondPlayerRngHash : game.firstPlayerRngHash;
				string currentHash = LocalPlayerInitiator ? game.firstPlayerRngHash : game.secondPlayerRngHash;
				if (opponentHash != "" && currentHash != "" && rngController.localNumbers != "")
				{
					rngController.SendRngNumbers();
				}

				List<int> availableDice;
				// Besides returning whether any move exists, this call refreshes each cell's
				// availableMoves and may schedule an automatic move.
				bool playerHasMoves = PlayerHasAvailableMoves(out availableDice);

				if (LocalPlayerIsMoving && LocalPlayerInGame)
				{//Если я делаю ход

					string diceString = game.diceNumbers.ToString();
					if (!playerHasMoves)
					{
						diceController.SetDicesTransparent(game.firstPlayerIsMoving, new List<int>());
					}
					else if (diceString.Length == 2 && diceString[0] != diceString[1] && availableDice.Count == 1)
					{
						List<DiceNumber> diceNumbers = GameUtil.GetDiceNumbers(game.diceNumbers);
						if (!DiceAvailableAfterAnyMove(game.boardData.Copy(), diceNumbers, availableDice[0]))
						{
							diceController.SetDicesTransparent(game.firstPlayerIsMoving, availableDice);
						}
					}
				}

				// Undo is offered only to the seated player on the move while the snapshot allows
				// it.
				if (LocalPlayerInGame && LocalPlayerIsMoving && game.undoAvailable)
				{
					uiController.ShowUndoButton();
				}
				else
				{//Иначе не дадим ему нажать отмену хода
					uiController.HideUndoButton();
				}
			}
			else if (game.status == GameStatus.Ended)
			{
				// Game over: hide all in-play UI, mark the local player connected again, and
				// delete both saved ids so a later Start does not reuse this game.
				uiController.confirmDialog.gameObject.SetActive(false);

				LocalPlayerConnected();

				board.ResetAvailableMovesHighlight();
				uiController.HideDoublingWaitingPopup();
				uiController.HideUndoButton();
				HideMoveTimer();

				uiController.HideIngameMenu();

				PlayerPrefs.DeleteKey(LAST_LONG_BACKGAMMON_GAME_ID_KEY);
				PlayerPrefs.DeleteKey(LAST_LONG_BACKGAMMON_SPECTATOR_GAME_ID_KEY);

				if (LocalPlayerInGame)
				{
                    // On a revenge offer, the side that asked sees the wait popup; the other side
                    // gets the confirm dialog unless one is already open.
                    if (game.gameState == "InitiatorRevenge" || game.gameState == "JoinRevenge")
                    {
                        if (LocalPlayerInitiator && game.gameState == "InitiatorRevenge" || !LocalPlayerInitiator && game.gameState == "JoinRevenge")
                        {
                            uiController.revengeWaitPopup.SetActive(true);
                        }
                        else if (!uiController.confirmDialog.gameObject.activeInHierarchy)
                        {
                            uiController.confirmDialog.ShowDialog(LocalizationManager.LangDictionary["Revenge"], LocalizationManager.LangDictionary["Different.OpponentOffersRevenge"], RevengeConfirm, RevengeDecline, 10);
                        }
                    }
					else
					{
						// A revenge offer that ended without a new game explains why: the opponent
						// left, or, for the asker, the opponent refused; the player who declined
						// sees nothing.
						if (game.gameState == "GameEnded" && (previousState == "InitiatorRevenge" || previousState == "JoinRevenge"))
						{
							bool wasSendedByMe = LocalPlayerInitiator && previousState == "InitiatorRevenge"
							                     || !LocalPlayerInitiator && previousState == "JoinRevenge";

							if (!OpponentConnected(game))
							{
								uiController.infoPopup.ShowDialog(LocalizationManager.LangDictionary["Different.RevengeCancellation"], LocalizationManager.LangDictionary["OpponentDisconnected"]);
							}
							else if (wasSendedByMe)
							{
								uiController.infoPopup.ShowDialog(LocalizationManager.LangDictionary["Different.RevengeCancellation"], LocalizationManager.LangDictionary["OpponentRefused"]);
							}
						}
						uiController.revengeWaitPopup.SetActive(false);
					}
				}

				// GAME_ENDED leaves the scene straight away; any other reason shows the result
				// popup once, unless it is already open.
				switch (game.endGameReason)
				{
					case (int)BackgammonErrorCode.GAME_ENDED:
						GameOver();
						break;
					default:
						if (!uiController.playerWinPopup.gameObject.activeInHierarchy)
						{
							Participant initiator = game.GetInitiatorParticipant();
							Participant joiner = game.GetJoinParticipant();
							// Money payout example: startRate 100, rateFactor 2, lossFactor 3,
							// maxRateFactor 4 gives a local bet of 200 and an opponent stake of
							// 600 capped to 400, so the winning shown is 400 + 200 = 600.
							int localBet = (int)game.startRate * game.rateFactor;

							// This sets the loss factor to 1 on the game object that is now also
							// stored in the field.
							if (game.jacobyRule && game.rateFactor == 1)
							{
								game.lossFactor = 1;
							}

							float opponentStake = game.startRate * game.rateFactor * game.lossFactor;

							if (game.maxRateFactor > 1 && opponentStake > game.startRate * game.maxRateFactor)
							{
								opponentStake = game.startRate * game.maxRateFactor;
							}

							float localPlayerWinning = opponentStake + game.startRate * game.rateFactor;

							// In matches both shown stakes fall back to startRate, but
							// localPlayerWinning keeps the value computed above.
							if (game.matchData.maxPoints != 0)
							{
								localBet = (int)game.startRate;
								opponentStake = game.startRate;
							}

							// The opponent is taken relative to the local participant, and its
							// tournament membership is passed next to the local player's.
							Participant opponent = game.GetLocalParticipant().initiator ? game.GetJoinParticipant() : game.GetInitiatorParticipant();

							bool isTournamentGame = game.tournamentData.tournamentId != 0;
							// Groups the end reasons into three flags that the popups use for
							// their wording.
							bool isWinByCanceling = game.endGameReason == (int)BackgammonErrorCode.GAME_WIN_BY_FAILED_REALIZE || game.endGameReason == (int)BackgammonErrorCode.GAME_WIN_BY_FIVE_ROLL;
                            bool isWinByFlag = game.endGameReason == (int)BackgammonErrorCode.GAME_WIN_TIME_UP || game.endGameReason == (int)BackgammonErrorCode.GAME_WIN_BY_DOUBLING_GAVE_UP;

							bool isWinByGivingUp = game.endGameReason == (int)BackgammonErrorCode.GAME_WIN_BY_GIVE_UP_REQUEST || game.endGameReason == (int)BackgammonErrorCode.GAME_LOST_BY_GIVE_UP_REQUEST;

							if (!isTournamentGame)
							{
								uiController.bothPlayersDisconnectedPopup.Hide();
								uiController.playerWinPopup.ShowPopup(initiator.user_id == game.winnerId, LocalPlayerInitiator, localBet, (int)localPlayerWinning, (int)opponentStake, game.lossFactor, game.currency, LocalPlayerInGame, isWinByCanceling, isWinByFlag, isWinByGivingUp, initiator.nickname, joiner.nickname, initiator.user_id, joiner.user_id, game.matchData, game.commission, game.tournamentPlayers.Contains(UserDataManager.Instance.id), game.tournamentPlayers.Contains(opponent.user_id));
							}
							else
							{
								uiController.tWelcomeWindow.Hide();
								uiController.bothPlayersDisconnectedPopup.Hide();
								uiController.tWinPopup.ShowPopup(initiator.user_id == game.winnerId, LocalPlayerInitiator, LocalPlayerInGame, initiator.nickname, joiner.nickname, initiator.user_id, joiner.user_id, isWinByCanceling, isWinByFlag, isWinByGivingUp, game.lossFactor, game.matchData, game.tournamentData);
							}
						}
						break;
				}
			}
			else if (game.status == GameStatus.Canceled)
			{
				// Same cleanup as for an ended game, then a message chosen by the cancel reason.
				uiController.confirmDialog.gameObject.SetActive(false);

				LocalPlayerConnected();

				board.ResetAvailableMovesHighlight();
				uiController.HideDoublingWaitingPopup();
				uiController.HideUndoButton();
				HideMoveTimer();

				uiController.HideIngameMenu();

				PlayerPrefs.DeleteKey(LAST_LONG_BACKGAMMON_GAME_ID_KEY);
				PlayerPrefs.DeleteKey(LAST_LONG_BACKGAMMON_SPECTATOR_GAME_ID_KEY);

				switch (game.endGameReason)
				{
					case (int)BackgammonErrorCode.GAME_CANCELED_OPPONENT_DISCONNECTED:
						// If the opponent drops while a revenge game is starting, an explanation
						// popup runs first with GameOver as its callback; otherwise the scene is
						// left at once.
						if (previousState == "StartingAfterRevenge")
						{
							uiController.infoPopup.ShowDialog(LocalizationManager.LangDictionary["TopMenu.Error"], LocalizationManager.LangDictionary["OpponentDisconnected"] + ",\n" + LocalizationManager.LangDictionary["Different.GameCanceled"], GameOver, 5f, 0);
						}
						else
						{
							GameOver();
						}
						break;
					case (int)BackgammonErrorCode.GAME_CANCELED_JOIN_TOURNAMENT:
						// Unlike the other cases, no GameOver callback is passed here.
						string title = "Внимание";
						string msg = "Оба игрока переходят в турнир\nИгра отменена, ставки возвращены игрокам.";
						uiController.ShowInfoPopup(title, msg);
						break;
					default:
						// Any other reason shows the raw error code, with GameOver passed to the
						// popup.
						uiController.ShowInfoPopup(LocalizationManager.LangDictionary["TopMenu.Error"], LocalizationManager.LangDictionary["Different.UnexpectedErrorGameCanceled"] + "\n" + LocalizationManager.LangDictionary["ErrorCode"] + " : " + game.endGameReason, 20, GameOver);
						break;
				}
			}
		}

		/// <summary>
		/// Same cube placement as in UpdateGameState, run against the stored game without a full
		/// update.
		/// </summary>
		public void SetDicePosition()
		{// вместо того, чтобы обновлять всю игру, можно высчитывать только эту строк
			if (game.rateFactor > 1)
			{
				uiController.doubleDice.gameObject.SetActive(true);
				uiController.doubleDice.SetValue(game.rateFactor);
				if (game.gameState != "FirstPlayerDoubling" && game.gameState != "SecondPlayerDoubling")
				{
					RectTransform targetTransform = uiController.middleDoubleDicePosition;
					if (!game.autoDoubleWasUsed)
					{
						bool firstPlayerIsDoubleInitiator = !game.lastDoubleByFirstPlayer;
						RectTransform firstPlayerPosition = LocalPlayerInitiator || !LocalPlayerInGame ? uiController.bottomDoubleDicePosition : uiController.topDoubleDicePosition;
						RectTransform secondPlayerPosition = LocalPlayerInitiator || !LocalPlayerInGame ? uiController.topDoubleDicePosition : uiController.bottomDoubleDicePosition;
						targetTransform = firstPlayerIsDoubleInitiator ? firstPlayerPosition : secondPlayerPosition;
					}
					
					uiController.doubleDice.SetPosition(targetTransform);
				}
			}
			else if (uiController.doubleDice.gameObject.activeInHierarchy && game.rateFactor == 1)
			{
				uiController.doubleDice.Reset(uiController.middleDoubleDicePosition);
			}
		}

		/// <summary>
		/// Pip count per colour from the stored board. Each cell takes the colour of its last chip
		/// and all its chips count as that colour. White counts 24 - index; Black measures from the
		/// opposite half, so index 12 counts 24 and index 11 counts 24 - 23 = 1.
		/// </summary>
		void CalculatePips()
		{
			int firstPlayerPips = 0;
			int secondPlayerPips = 0;
			int firstPlayerChipsOnBoard = 0;
			int secondPlayerChipsOnBoard = 0;

			foreach (CellData cellData in game.boardData.cellsData)
			{
				int chipsCount = cellData.chips.Count;
				
				if (chipsCount > 0)
				{
					int pips = 0;
					
					if (game.boardData.chipsData[cellData.LastChipIndex].chipColor == (int)ChipColor.White)
					{
						pips = 24 - cellData.index;
						firstPlayerChipsOnBoard += chipsCount;
						firstPlayerPips += chipsCount * pips;
					}
					else
					{
						pips = 24 - (cellData.index >= 12 ? cellData.index - 12 : cellData.index + 12);
						secondPlayerChipsOnBoard += chipsCount;// количество фишек, находящихся на доске
						secondPlayerPips += chipsCount * pips;
					}
				}
			}
			int firstPlayerChipsInDiscard = 0;
			int secondPlayerChipsInDiscard = 0;
			foreach (ChipData chipData in game.boardData.chipsData)
			{
				if (chipData.cellIndex == -1)
				{
					if (chipData.chipColor == (int)ChipColor.White)
					{
						firstPlayerChipsInDiscard++;
					}
					else
					{
						secondPlayerChipsInDiscard++;
					}
				}
			}

			// Each colour has 15 chips; those neither on a cell nor discarded count 25 pips each.
			// Example: 13 White on cells and 1 discarded leave 1 chip adding 25.
			int firstPlayerChipsInRemainings = 15 - firstPlayerChipsOnBoard - firstPlayerChipsInDiscard;
			int secondPlayerChipsInRemainings = 15 - secondPlayerChipsOnBoard - secondPlayerChipsInDiscard;

			firstPlayerPips += firstPlayerChipsInRemainings * 25;// пи - пипсов,сколько надо проходить на доске
			secondPlayerPips += secondPlayerChipsInRemainings * 25;


			// The indicators swap only for the seated joiner.
			bool invertIndicators = LocalPlayerInGame && !LocalPlayerInitiator;
			uiController.boardsController.SetPlayerPips(firstPlayerPips, secondPlayerPips, invertIndicators, LocalPlayerInitiator, LocalPlayerInGame);
		}

		/// <summary>
		/// Takes the mover's bank minus any overrun past moveEndTime in estimated server time:
		/// moveEndTime 100,000, now 103,000 and bank 30,000 leave 27,000.
		/// </summary>
		void UpdateMoveTimer()
		{
			Participant movingParticipant = game.GetMovingPlayer();
			long timeBankLeft = movingParticipant.gameTimeBank;
			long currentTime = CurrentMillis.Millis - serverTimeDiff;
			if (currentTime > movingParticipant.moveEndTime)
			{
				timeBankLeft = timeBankLeft - (currentTime - movingParticipant.moveEndTime);
            }
			ShowMoveTimer(movingParticipant.moveEndTime, timeBankLeft);
		}

		/// <summary>
		/// Picks the mover's timer widget (the initiator at the bottom for the initiator and
		/// spectators) and its paired New widget, then starts both so they show the part already
		/// elapsed.
		/// </summary>
		void ShowMoveTimer(long moveEndTime, long timeBankLeft)
		{
			long currentTime = CurrentMillis.Millis - serverTimeDiff;

			bool firstPlayerAtBottom = LocalPlayerInitiator || !LocalPlayerInGame;
			GameObject movingPlayerTimerObject = game.firstPlayerIsMoving ? (firstPlayerAtBottom ? uiController.bottomTimerGameObject : uiController.topTimerGameObject) : (firstPlayerAtBottom ? uiController.topTimerGameObject : uiController.bottomTimerGameObject);
			GameObject movingPlayerTimerObjectNew = movingPlayerTimerObject == uiController.topTimerGameObject ? uiController.topTimerGameObjectNew : uiController.bottomTimerGameObjectNew ;
			// The time bank is offered only outside tournaments, once per turn, to the seated
			// mover who still has banks.
			if (game.tournamentData.tournamentId == 0 && !timeBankUsed && LocalPlayerInGame && LocalPlayerIsMoving
				&& UserDataManager.Instance.TimeBanksCount > 0)
			{
				uiController.ShowTimeBank();
			}
			

			float time = 0f;
			float duration = 0f;
			float initialOffset = 0f;
			bool overTime = false;
			// Past moveEndTime the timer runs on the bank: a 60,000 bank with 27,000 left gives
			// time 27, duration 60 and a start 33 s before Time.time. Otherwise a moveTime of
			// 30,000 with 12 s left starts 18 s back.
			if (moveEndTime <= currentTime) // время тайм-банка
			{
				time = timeBankLeft / 1000f;				
				overTime = true;
				initialOffset = Time.time - (game.gameTimeBank / 1000f - time);
				duration = game.gameTimeBank / 1000f;
			}
			else
			{
				time = (moveEndTime - currentTime) / 1000f;
				initialOffset = Time.time - (game.moveTime / 1000f - time);
				duration = game.moveTime / 1000f;
			}

			// With no time left both timers are hidden; otherwise UpdateMoveTimer is handed to
			// both timers as their callback.
			if (time > 0f)
			{
				uiController.moveTimer.StartTimer(movingPlayerTimerObject, initialOffset, duration,
										UpdateMoveTimer, LocalPlayerInGame && LocalPlayerIsMoving, overTime);
				uiController.moveTimerNew.StartTimer(movingPlayerTimerObjectNew, initialOffset, duration,
										UpdateMoveTimer, LocalPlayerInGame && LocalPlayerIsMoving, overTime);
				
			}
			else
			{
				HideMoveTimer();
			}
		}

		// Ping
		void Update()
		{
			// Pings every 2 seconds of frame time while AMQP is connected; the accumulator resets
			// to 0, dropping any overshoot, and does not advance while disconnected.
			if (!AMQPConnectionManager.Instance.IsConnected)
			{
				return;
			}

			// Hearbeat messages for RabbitMQ
			pingTimer += Time.deltaTime;
			if (pingTimer >= 2f)
			{
				pingTimer = 0f;
				SendGameMessage((int)GameMessageCode.LONG_BACKGAMMON_PING_REQUEST, "");
			}
		}

		/// <summary>
		/// The initiator sees the joiner's confirmation popup with balance and diamond flag, the
		/// joiner sees a waiting popup, and anyone else sees neither.
		/// </summary>
		void SetPlayerConfirmationUI()
		{
			Participant initiator = game.GetInitiatorParticipant();
			Participant joiner = game.GetJoinParticipant();

			if (initiator.user_id == UserDataManager.Instance.id)
			{
				uiController.ShowRemotePlayerConfirmationPopup(joiner.user_id, joiner.avatar, joiner.nickname, joiner.balance.Amount(), game.currency == GameCurrencyCode.DIAMONDS, Time.time);
			}
			else if (joiner.user_id == UserDataManager.Instance.id)
			{
				uiController.ShowRemotePlayerConfirmationWaitingPopup();
			}
		}

		public override void GameOver()
		{
			LeaveGame();
		}

		protected override void LeaveGame()
		{
			#region For spectators
			// Both saved ids are set to empty strings rather than deleted before the menu loads.
			PlayerPrefs.SetString(LAST_LONG_BACKGAMMON_GAME_ID_KEY, "");
			PlayerPrefs.SetString(LAST_LONG_BACKGAMMON_SPECTATOR_GAME_ID_KEY, "");
			#endregion
			ExitToMenu();
		}

		public void ExitToMenu()
		{
			SceneManager.LoadScene("menu");
		}

		/// <summary>
		/// Schedules the roll UI after the delay. Indexes not above the last sent one are skipped,
		/// and pending AutoRandom and _ShowRngSlider calls are cancelled so only one is queued.
		/// Example: last sent 4, index 5 passes; a repeated 4 is logged and skipped.
		/// </summary>
		public override void ShowRngSlider(float delay, int genIndex)
		{
			Logger.Log("ShowRNGSlider. " + "Index: " + genIndex + " delay = " + delay, gameId);

			uiController.confirmDialog.gameObject.SetActive(false);

			if (genIndex > BackgammonRngController.LastSendedHashRngIndex)
			{
				rngController.GenIndex = genIndex;
				CancelInvoke("AutoRandom");
				CancelInvoke("_ShowRngSlider");
				Invoke("_ShowRngSlider", delay);
			}
			else
			{
				Logger.Log("Already sended", gameId);
			}
		}

		void _ShowRngSlider()
		{
			// Spectators get no roll UI.
			if (!LocalPlayerInGame)
			{
				return;
			}

			if (game.gameState == "FirstMoveDiceGeneration")
			{
				uiController.tWelcomeWindow.Hide();
			}

			// True when an automatic double happened or the opponent made the last double.
			bool lastDoubleUsedByOpponentPlayer = game.autoDoubleWasUsed
				|| (game.lastDoubleByFirstPlayer == true && !LocalPlayerInitiator)
				|| (game.lastDoubleByFirstPlayer == false && LocalPlayerInitiator);

			// The double button needs: local mover, doubling allowed, dice phase, cube below max,
			// cube still at 1 or last doubled by the opponent, and the doubling toggle off.
			bool showDoubleButton = LocalPlayerIsMoving && game.maxRateFactor > 1 && game.gameState == "DiceGeneration" && game.rateFactor < game.maxRateFactor
									&& (game.rateFactor == 1 || lastDoubleUsedByOpponentPlayer) // rateFactor == 1 - Dice размер куба ставок
									&& !uiController.IsDoublingToggleOn;
			// In a match the button is withheld when the local player is one point short:
			// maxPoints 7 with winPoints 6 hides it.
			if (showDoubleButton && game.matchData != null && game.matchData.maxPoints != 0)
			{
				Participant localParticipant = game.GetLocalParticipant();
				showDoubleButton = !(game.matchData.maxPoints - localParticipant.winPoints == 1);
			}

			if (showDoubleButton)
			{
				// A 2-second window lets the player double before rolling; when it runs out, the
				// timer callbacks relabel the buttons.
				float showDoubleButtonTime = 2f;

				uiController.doublingButtonTimer.StartTimer(
					showDoubleButtonTime,
					Time.time,
					delegate
					{
						uiController.doublingButtonTimer.GetComponentInChildren<Text>().text =
							LocalizationManager.LangDictionary["ToDouble"];
					});

				uiController.doublingButtonTimerNew.StartTimer(showDoubleButtonTime, Time.time,
					delegate
					{
						uiController.doublingButtonTimerNew.GetComponentInChildren<Text>().text =
							LocalizationManager.LangDictionary["ToDouble"];
					});
				uiController.doubleButtonTimerFillamount.StartTimer(showDoubleButtonTime);
			}

			uiController.SetDoubleButtonInteractable(showDoubleButton);

			// With auto roll, the roll waits those 2 seconds only if doubling is possible,
			// otherwise it runs now; the manual input is skipped either way.
			if (ApplicationSettings.GetAutoRandomOption())
			{
				if (showDoubleButton)
				{
					Invoke("AutoRandom", 2f);
				}
				else
				{
					AutoRandom();
				}
				return;
			}

			showRngInput = UserDataManager.Instance.rngInputAvailable && ApplicationSettings.GetRngInputOption();
			// The number input gets 5 seconds and the slider 3; whichever is not used is hidden.
			float duration = showRngInput ? 5f : 3f;

			if (showRngInput)
			{
				randomSlider.gameObject.SetActive(false);
				randomInput.onValueSelected = RngValueSelected;
				randomInput.ShowInput();
			}
			else
			{
				randomInput.gameObject.SetActive(false);

				randomSlider.ShowSlider();
				randomSlider.gameObject.SetActive(true);
				randomSlider.onSliderValueSelected = RngValueSelected;//добавляем иначе работать не будет
			}

			// The local player's roll: its seat is at the bottom.
			uiController.rngTimer.StartTimer(
				uiController.bottomTimerGameObject,
				Time.time, duration,
				RndTimerExpire, false, false);
			uiController.rngTimerNew.StartTimer(
				uiController.bottomTimerGameObjectNew,
				Time.time, duration, RndTimerExpire, false, false);
		}

		/// <summary>
		/// Each cell's availableMoves is cleared first; later code (highlighting, AutoFirstMove,
		/// DiceAvailableAfterAnyMove, HighlightCellAvailableForChips) reads those lists.
		/// availableDice gathers each distinct die value used by any found move. Non-players get
		/// false at once with an empty list.
		/// </summary>
		public bool PlayerHasAvailableMoves(out List<int> availableDice)
		{// проверяем мое состояние
			availableDice = new List<int>();
			if (!LocalPlayerInGame)
			{// я должен играть, если я не в игре, то нет смысла
				return false;
			}
			
			board.ResetAvailableMovesHighlight();

			foreach (CellData cellData in game.boardData.cellsData)
			{
				cellData.availableMoves.Clear();
			}
			
			List<DiceNumber> diceNumbers = GameUtil.GetDiceNumbers(game.diceNumbers);//разворачиваем кости в набор выпавших значений
			bool anyMove = false;
			// Whether all dice can be used is worked out once for the whole board and passed to
			// each cell's search.
			bool canRealizeAllDice = LongBackgammonRules.CanRealizeAllDice(game.boardData, diceNumbers, game.firstPlayerIsMoving);
			List<List<ChipMove>> movesResult = new List<List<ChipMove>>();
			
			foreach (CellData cellData in game.boardData.cellsData) //перебираем все клетки начиная с первой идя по часовой стрелке ч/б
			{
				int movingPlayerChipColor = game.firstPlayerIsMoving ? (int)ChipColor.White : (int)ChipColor.Black;//игрок ходит чем(цветом)

				if (!cellData.IsEmpty && game.boardData.chipsData[cellData.LastChipIndex].chipColor == movingPlayerChipColor) //если клетка не пустая и цвета совпадают (игрок делает ход фишками своего цвета)
				{
					if (LongBackgammonRules.FindAvailableMoves(game.boardData, diceNumbers, game.firstPlayerIsMoving, cellData.index, out movesResult, canRealizeAllDice))
					{
						anyMove = true;
					}
					foreach (List<ChipMove> chipMovesSet in movesResult)
					{
						foreach (ChipMove chipMove in chipMovesSet)
						{
							if (!availableDice.Contains(chipMove.diceNumber))
							{
								availableDice.Add(chipMove.diceNumber);
							}
						}
					}
				}
			}

			// Only the local mover in PlayerMove gets highlights and automatic actions, in
			// priority: auto first move, then mandatory move, then auto discard; scheduling an
			// earlier one returns before the later ones.
			if (LocalPlayerIsMoving && game.gameState == "PlayerMove")// в игре локальный игрок ходит и игра находится в состоянии PlayerMove
			{
				board.AvailableMovesHighlight(game.boardData.cellsData);

				if ((game.firstPlayerIsMoving && game.boardData.firstPlayerMovesCount == 0
				     || !game.firstPlayerIsMoving && game.boardData.secondPlayerMovesCount == 0)//первый ход
				    && ApplicationSettings.GetAutoFirstMoveOption())
				{
					// The auto first move is skipped for a double-three roll (four dice of Three).
					if (!(diceNumbers.Count == 4 && diceNumbers[0].Value == (int)DiceValue.Three))
					{
						Invoke("AutoFirstMove", 1f);
						return anyMove;
					}
				}

				if (anyMove)//если есть ход и обязательный ход
				{
					if (ApplicationSettings.GetMandatoryMoveOption() && GetMandatoryMove(game.boardData.cellsData, diceNumbers) != null)
					{
						Invoke("MandatoryMove", 0.5f);
						return anyMove;
					}

					if (ApplicationSettings.GetAutoRemoveChipsOption())
					{
						Invoke("StartAutoDiscard", 0.5f);
					}
				}
			}
			return anyMove;
		}

		/// <summary>
		/// Tries each move set from each cell on its own board copy, applying its steps in turn and
		/// removing the used die each time. After any step it returns true as soon as some next
		/// move uses a die other than availableDice, and false if none does.
		/// </summary>
		bool DiceAvailableAfterAnyMove(LongBackgammonBoardData boardData, List<DiceNumber> diceNumbers, int availableDice)
		{
			foreach (CellData cellData in boardData.cellsData)
			{
				foreach (List<ChipMove> moveSet in cellData.availableMoves)
				{
					LongBackgammonBoardData boardCopy = boardData.Copy();
					List<DiceNumber> remainingDice = new List<DiceNumber>(diceNumbers);

					foreach (ChipMove chipMove in moveSet)
					{
						// The top chip of the start cell is the one moved.
						List<int> startCellChips = boardCopy.cellsData[chipMove.startCell].chips;
						int chipIndex = startCellChips[startCellChips.Count - 1];
						boardCopy.MoveChipToCell(chipIndex, chipMove.endCell);

						// Find returns the first matching die, so with doubles one copy is removed
						// per step.
						DiceNumber usedDice = remainingDice.Find(number => number.Value == chipMove.diceNumber);
						remainingDice.Remove(usedDice);

						bool canRealizeAllDice = LongBackgammonRules.CanRealizeAllDice(boardCopy, remainingDice, game.firstPlayerIsMoving);

						foreach (CellData nextCellData in boardCopy.cellsData)
						{
							int movingPlayerChipColor = game.firstPlayerIsMoving ? (int)ChipColor.White : (int)ChipColor.Black;
							List<List<ChipMove>> nextMoves;

							if (!nextCellData.IsEmpty && boardCopy.chipsData[nextCellData.LastChipIndex].chipColor == movingPlayerChipColor
							    && LongBackgammonRules.FindAvailableMoves(boardCopy, remainingDice, game.firstPlayerIsMoving, nextCellData.index, out nextMoves, canRealizeAllDice))
							{
								foreach (List<ChipMove> nextMoveSet in nextMoves)
								{
									foreach (ChipMove nextMove in nextMoveSet)
									{
										if (nextMove.diceNumber != availableDice)
										{
											return true;
										}
									}
								}
							}
						}
					}
				}
			}
			return false;
		}

		void AutoFirstMove()
		{
			// Walks the mover's cells in the board's order for that side and plays the first move
			// set of the first own cell that has one.
			int[] indices = game.firstPlayerIsMoving ? game.boardData.firstPlayerCellsIndicesOrder : game.boardData.secondPlayerCellsIndicesOrder;
			foreach (int cellIndex in indices)
			{

				CellData cellData = game.boardData.cellsData[cellIndex];
				int movingPlayerChipColor = game.firstPlayerIsMoving ? (int)ChipColor.White : (int)ChipColor.Black;

				if (!cellData.IsEmpty && game.boardData.chipsData[cellData.LastChipIndex].chipColor == movingPlayerChipColor && cellData.availableMoves.Count > 0)
				{
					List<ChipMove> moves = cellData.availableMoves[0];
					Move(moves, game.boardData.cellsData);
					break;
				}
			}
		}
		void MandatoryMove()
		{// делает сам перемещение за нас если мы нажали галочку
			// Recomputes the mandatory move when the invoke fires, rather than reusing the one
			// found when it was scheduled.
			List<DiceNumber> diceNumbers = GameUtil.GetDiceNumbers(game.diceNumbers);
			List<ChipMove> moves = GetMandatoryMove(game.boardData.cellsData, diceNumbers);

			if (moves != null)
			{
				Move(moves, game.boardData.cellsData);
			}
		}

		void StartAutoDiscard()
		{//Завершающая фаза игры
			// Discards at most one chip per snapshot: the guard is set before DiscardChip and
			// cleared in UpdateGameState. Colour and rules follow the local seat, which matches
			// the mover because this is only scheduled while LocalPlayerIsMoving.
			if (autoDiscardInProccess)
			{
				return;
			}
			if (game.boardData.AllChipsInHouse(game.firstPlayerIsMoving))//все фишки дома
			{
				bool isInitiator = LocalPlayerInitiator;
				List<DiceNumber> diceNumbers = GameUtil.GetDiceNumbers(game.diceNumbers);//определение выпавших чисел на костях из диапазона [0-6]
				bool canRealizeAllDice = LongBackgammonRules.CanRealizeAllDice(game.boardData, diceNumbers, isInitiator);
				ChipColor movingPlayerChipColor = isInitiator ? ChipColor.White : ChipColor.Black;
				// Chips with no Cell are left out.
				ChipView[] allMovingPlayerChips = Array.FindAll(board.AllChips, x => x.CurrentChipColor == movingPlayerChipColor && x.Cell != null);
				
				foreach (ChipView chip in allMovingPlayerChips)
				{
					List<ChipMove> discardMoves = new List<ChipMove>();
					bool chipCanBeDiscarded = LongBackgammonRules.ChipFromCellBeDiscarded(game.boardData, chip.Cell.Index, diceNumbers, isInitiator, out discardMoves, canRealizeAllDice);
					
					if (chipCanBeDiscarded)
					{
						autoDiscardInProccess = true;

						// The top chip of that cell is the one discarded.
						selectedChip = chip.Cell.LastChip();
						
						DiscardChip();
						return;
					}
				}
			}
		}
		
		/// <summary>
		/// Highlights only the targets already stored in the cell's availableMoves and hands the
		/// chip to the drag controller; no new search runs here.
		/// </summary>
		public override void SelectChip(ChipView chip)
		{
			ResetChipSelection();//сбрасываем выделение фишки
			board.ResetCellsHighlight();//сбрасываем выделение клетки
			
			selectedChip = chip;
			
			selectedChip.Selected = true;//выделяем нажатую фишку
			
			List<List<ChipMove>> moves = new List<List<ChipMove>>();
			List<DiceNumber> diceNumbers = GameUtil.GetDiceNumbers(game.diceNumbers);//разобрать число на составляющие
			ChipData cData = game.boardData.chipsData[chip.index];// индекс выделенной фишки
			
			HighlightCellAvailableForChips(game.boardData);
			
			chipMoveController.StartChipMoving(selectedChip);
		}

		public override void OneTouchChipMove(ChipView chip)
		{
			ResetChipSelection();
			board.ResetCellsHighlight();

			if (chip.Cell == null)
			{
				return;
			}
			// One tap acts on the top chip of the tapped cell; a cell with no move plays the
			// wrong-chip sound.
			selectedChip = chip.Cell.LastChip();
			
			if (!selectedChip.Cell.MoveAvailable)
			{
				FindObjectOfType<SoundSheduler>().PlayOneShotSound("wrongChip", 1f);
				return;
			}
			
			List<List<ChipMove>> moves = new List<List<ChipMove>>();
			List<DiceNumber> diceNumbers = GameUtil.GetDiceNumbers(game.diceNumbers);
			ChipData cData = game.boardData.chipsData[selectedChip.index];

			bool canRealizeAllDice = LongBackgammonRules.CanRealizeAllDice(game.boardData, diceNumbers, game.firstPlayerIsMoving);
			LongBackgammonRules.FindAvailableMoves(game.boardData, diceNumbers, game.firstPlayerIsMoving, selectedChip.Cell.Index, out moves, canRealizeAllDice);
			
			
			// Picks the move set whose first step uses the largest die, ties keeping the earlier
			// set: dice 6 and 2 take the 6 step. An endCell of -1 means discard.
			if (moves.Count > 0)
			{
				ChipMove stepMove = moves[0][0];
				
				foreach (List<ChipMove> m in moves)
				{
					ChipMove chipMove = m[0];
					
					if (chipMove.diceNumber > stepMove.diceNumber)
					{
						stepMove = chipMove;
					}
				}
				
				if (stepMove.endCell == -1)
				{
					DiscardChip();
				}
				else
				{
					OnCellClick(board.AllCells[stepMove.endCell]);
				}
			}
		}

		void HighlightCellAvailableForChips(LongBackgammonBoardData boardData)
		{
			// An endCell of -1 lights the mover's discard area and the matching top or bottom New
			// view; any other index lights that cell.
			foreach (List<ChipMove> moveSet in boardData.cellsData[boardData.chipsData[selectedChip.index].cellIndex].availableMoves)
			{
				foreach (ChipMove move in moveSet)
				{
					if (move.endCell == -1)
					{
						if (game.firstPlayerIsMoving)
						{
							board.player1DiscardedChips.Highlight = true;
							if (board.player1DiscardedChips == board.topDiscardChips)
							{
								board.topDiscardChipsNew.Highlight = true;
							}
							else
							{
								board.bottomDiscardChipsNew.Highlight = true;
							}
						}
						else
						{
							board.player2DiscardedChips.Highlight = true;
							if (board.player2DiscardedChips == board.topDiscardChips)
							{
								board.topDiscardChipsNew.Highlight = true;
							}
							else
							{
								board.bottomDiscardChipsNew.Highlight = true;
							}
						}
					}
					else
					{
						board.AllCells[move.endCell].Highlighted = true;
					}
				}
			}
		}

		public override void CheckOpponentConnection()
		{
			//Проверка подсключения оппонента
			bool opponentIsConnected = OpponentConnected(game) || game.status != GameStatus.Active;
			// A game that is no longer active counts as connected, so the timer is hidden after it
			// ends; when the opponent returns, the disconnect timer gives way to the move timer in
			// PlayerMove.
			if (opponentWasDisconnected && opponentIsConnected)
			{// if он был разъединен, но сейчас подсоединился, то пока что скрываем и запускаем таймер хода
				opponentWasDisconnected = false;
				uiController.HidePlayerDisconnectedTimer();//вырубаем игроку таймер хода на дисконнект
				if (game.gameState == "PlayerMove")
				{
					UpdateMoveTimer();
				}
			}
			else if (!opponentIsConnected)
			{// если он отключен то мы устанавливаем флаг отключения и показываем таймер
				opponentWasDisconnected = true;
				Participant opponent = LocalPlayerInitiator ? game.GetJoinParticipant() : game.GetInitiatorParticipant();
				ShowPlayerDisconnectTimer(opponent);
			}
		}

		public override void CheckGamersConnection()
		{
			// Spectator version: counts disconnected gamers. Both gone shows one shared popup
			// until one returns; one gone shows that player's timer; none clears the timer and
			// restores the move timer in PlayerMove.
			if (game.status != GameStatus.Active)
			{
				return;
			}
			List<Participant> gamers = game.GetGamers();
			Participant disconnectedPlayer = null;
			bool bothDisconnected = false;
			foreach (Participant p in gamers)
			{
				if (!p.connected)
				{
					if (disconnectedPlayer != null)
					{
						bothDisconnected = true;
					}

					disconnectedPlayer = p;
				}
			}
			if (bothDisconnected)
			{
				opponentWasDisconnected = false;
				
				if (!bothPlayersWasDisconnected && disconnectedPlayer != null)
				{
					bothPlayersWasDisconnected = true;
					
					bool initiatorMove = game.gameState == "PlayerMove" && game.firstPlayerIsMoving;
					bool joinMove = game.gameState == "PlayerMove" && !game.firstPlayerIsMoving;
					
					uiController.HidePlayerDisconnectedTimer();
					uiController.bothPlayersDisconnectedPopup.ShowDialog(game.GetInitiatorParticipant(), game.GetJoinParticipant(), game.gameTimeBank / 1000, initiatorMove, joinMove);
				}
			}
			else
			{
				if (bothPlayersWasDisconnected)
				{
					bothPlayersWasDisconnected = false;
					uiController.HidePlayerDisconnectedTimer();
				}
				
				if (opponentWasDisconnected && disconnectedPlayer == null)
				{
					opponentWasDisconnected = false;
					
					uiController.HidePlayerDisconnectedTimer();
					
					if (game.gameState == "PlayerMove")
					{
						UpdateMoveTimer();
					}
				}
				else if (disconnectedPlayer != null)
				{
					opponentWasDisconnected = true;
					ShowPlayerDisconnectTimer(disconnectedPlayer);
				}
			}
		}

		public void ShowPlayerDisconnectTimer(Participant participant)
		{
			// Grace time in seconds starts from the bank, clamped at 0 before the adjustments. On
			// this player's move the unused move time is added or the overrun subtracted: bank
			// 60,000, moveEndTime 100,000, disconnect 90,000 gives 70 s. Otherwise the server time
			// since the disconnect is subtracted: 15 s gives 45 s.
			float duration = participant.gameTimeBank / 1000f;//для обоих случаев duration начинается со значения gameTimeBank
			if (duration < 0) duration = 0;
			if (game.gameState == "PlayerMove" && participant.gamer && (participant.initiator && game.firstPlayerIsMoving || !participant.initiator && !game.firstPlayerIsMoving))
			{// если ожидаем на ходе, то сравнивается moveEndTime и disconnectTime 

				if (participant.moveEndTime > participant.disconnectTime)
				{
					long timeLeft = participant.moveEndTime - participant.disconnectTime;
					duration += timeLeft / 1000f;
				}
				else
				{
					long timePassed = participant.disconnectTime - participant.moveEndTime;
					duration -= timePassed / 1000f;
				}
			}
			else
			{//если ожидаем оппонента (сами же ходим), то не сравниваем moveEndTime и disconnectTime, атиграем от disconnectTime
				long timePassed = (CurrentMillis.Millis - serverTimeDiff) - participant.disconnectTime;
				duration -= timePassed / 1000f;
			}

			uiController.StartPlayerDisconnectedTimer(participant, duration, Time.time, participant.nickname, LocalPlayerInGame, -1, game.gameTimeBank / 1000f);
		}

		public override void LocalPlayerDisconnected()
		{
			// Only during an active game; the flag is cleared through LocalPlayerConnected on the
			// next accepted snapshot.
			if (game.status != GameStatus.Active)
			{
				return;
			}
			Logger.Log("Local player disconnected", gameId);
			localPlayerDisconnected = true;
			HideMoveTimer();
			uiController.HidePlayerDisconnectedTimer();
		}

		bool OpponentConnected(LongBackgammonGame game)
		{
			// Returns the connected flag of the first other gamer, or true when there is none.
			foreach (Participant p in game.participants)
			{
				if (p.gamer && p.user_id != UserDataManager.Instance.id)
				{
					return p.connected;
				}
			}
			return true;
		}

		void DoubleButtonAction()
		{
			if (!LocalPlayerInGame)
			{
				return;
			}

			if (game.status != GameStatus.Active)
			{
				return;
			}

			// Stops the auto roll and hides the roll UI before the dialog; startRate 100 with
			// rateFactor 1 shows a stake of 200 after doubling.
			uiController.SetDoubleButtonInteractable(false);

			StopAutoRandom();
			uiController.rngTimer.gameObject.SetActive(false);
            uiController.rngTimerNew.gameObject.SetActive(false);

			uiController.rndSlider.transform.parent.gameObject.SetActive(false);

			float localPlayerBetAmount = game.startRate * game.rateFactor;
			
			bool isMultiMatchGame = game.matchData.maxPoints != 0;
			float bet = isMultiMatchGame ? game.rateFactor * 2 : game.startRate * (game.rateFactor * 2);

			string hurryMessage = LocalizationManager.LangDictionary["Different.ActivateDoubling"];
			hurryMessage += "\n" + (game.matchData.maxPoints == 0 ? LocalizationManager.LangDictionary["Different.BetAfterDoubling"] + ": " + (localPlayerBetAmount * 2f) : "");
			
			uiController.ShowDoublingDialog(LocalizationManager.LangDictionary["Doubling"], hurryMessage, bet, DoubleRateRequest, DoublingCancel, 20, isMultiMatchGame);
		}

		public void DoubleRateRequest()
		{
			SendGameMessage((int)GameMessageCode.LONG_BACKGAMMON_LOCAL_PLAYER_DOUBLE_REQUEST, "");
		}

		public void DoubleRateConfirm()
		{
			SendGameMessage((int)GameMessageCode.LONG_BACKGAMMON_LOCAL_PLAYER_DOUBLE_CONFIRM, "");
		}

		public void DoubleRateDecline()
		{
			SendGameMessage((int)GameMessageCode.LONG_BACKGAMMON_LOCAL_PLAYER_DOUBLE_DECLINE, "");
		}

		public void RedoubleRequest()
		{
			SendGameMessage((int)GameMessageCode.LONG_BACKGAMMON_LOCAL_PLAYER_REDOUBLE_REQUEST, "");
		}

		public override void TimeBankUsed(bool firstPlayer, int timeBankLeft)
		{
			// The local bank count changes only when the event is for the local seat; the sound
			// and animation play for everyone.
			if (firstPlayer && LocalPlayerInitiator || !firstPlayer && !LocalPlayerInitiator)
			{
				UserDataManager.Instance.TimeBanksCount = timeBankLeft;
			}

			SoundSheduler soundSheduler = FindObjectOfType<SoundSheduler>();
			if (soundSheduler != null)
			{
				soundSheduler.PlayOneShotSound("timer-begin", 1f);				
			}

			uiController.AnimateTimeBank(LocalPlayerInGame, LocalPlayerIsMoving, game.firstPlayerIsMoving);
		}

		public override void TimeBankUseError(bool firstPlayer, int timeBankLeft)
		{
			if (firstPlayer && LocalPlayerInitiator || !firstPlayer && !LocalPlayerInitiator)
			{
				UserDataManager.Instance.TimeBanksCount = timeBankLeft;
			}
		}

		public void RevengeDecline()
		{
			SendGameMessage((int)GameMessageCode.LONG_BACKGAMMON_LOCAL_PLAYER_REVENGE_DECLINE, "");
		}
		public void RevengeConfirm()
		{
			SendGameMessage((int)GameMessageCode.LONG_BACKGAMMON_LOCAL_PLAYER_REVENGE_CONFIRM, "");
		}

		public override void StartRevengeGame(long gameId)
		{
			// Cancels queued roll calls, clears usersInfoSet and the RNG index, saves the new id
			// and reruns Start, which makes a new salt because the id changed and reconnects;
			// boardWasInit stays set.
			if (!LocalPlayerInGame)
			{
				return;
			}
			CancelInvoke("AutoRandom");
			CancelInvoke("_ShowRngSlider");

			uiController.rndSlider.transform.parent.gameObject.SetActive(false);

			usersInfoSet = false;

			uiController.revengeWaitPopup.SetActive(false);
			uiController.playerWinPopup.gameObject.SetActive(false);

			this.gameId = gameId;
			rngController.GenIndex = 0;

			PlayerPrefs.SetString(LAST_LONG_BACKGAMMON_GAME_ID_KEY, gameId.ToString());//переопределяем после реванша
			PlayerPrefs.Save();//сохраняем

			Start();
		}
	}
}
