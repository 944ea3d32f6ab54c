/*
 * Runs the client side of a two-player high/low dice match that is kept in step over an AMQP
 * queue. Start restores or creates a per-game salt and announces the player, Update pings every
 * two seconds, and each game snapshot from the server goes through UpdateGameState, which swaps in
 * the new Game, redraws dice, money, popups and timers, and dispatches on state changes. Bets,
 * rates, top-ups, revenge and RNG inputs all leave through the same JSON message envelope. Payouts
 * come from the static CalculateWin, which counts two-dice combinations, and the same formula
 * drives bet validation, slider limits and the automatic move.
 */
using System;
using Controller;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace HighLowGame
{
	public class GameController : MonoBehaviour
	{
		[SerializeField] private DiceController firstPlayerDiceController;
		[SerializeField] private DiceController secondPlayerDiceController;
		[SerializeField] private RandomInput randomInput;
		[SerializeField] private RandomSlider randomSlider;
		[SerializeField] private RngController rngController;

		/// <summary>
		/// Must be assigned before Start or any property setter runs, because every setter and
		/// handler below writes into it.
		/// </summary>
		public UIController ui;

		/// <summary>
		/// Set once by the first UpdateGameState, so the slider events are subscribed and the
		/// slider range is set only on the first snapshot.
		/// </summary>
		public bool gameStarted;

		/// <summary>
		/// Setting these fields directly skips the UI refresh that the HighWin/LowWin properties
		/// perform, so code that should update the screen goes through the properties.
		/// </summary>
		public float highWin;
		public float lowWin;
		private int firstPlayerDices;
		private int secondPlayerDices;

		public float HighWin
		{
			get => highWin;

			set
			{
				highWin = value;
				ui.HighWin = highWin;
			}
		}

		public float LowWin
		{
			get => lowWin;

			set
			{
				lowWin = value;
				ui.LowWin = lowWin;
			}
		}

		public int FirstPlayerDices
		{
			get => firstPlayerDices;

			set
			{
				firstPlayerDices = value;
				ui.FirstPlayerDices = value;
			}
		}

		public int SecondPlayerDices
		{
			get => secondPlayerDices;

			set
			{
				secondPlayerDices = value;
				ui.SecondPlayerDices = value;
			}
		}

		public long gameId;

		private bool playersInfoWasSet;
		public static string user_hash => UserInfo.UserHash;
		/// <summary>
		/// Starts as an empty Game so the first UpdateGameState has a previous gameState to compare
		/// against.
		/// </summary>
		public Game game = new Game();


		/// <summary>
		/// True when the local user created the game; the initiator always occupies the "first
		/// player" slots (firstPlayerAmount, firstPlayerRngHash, first dice controller).
		/// </summary>
		public bool LocalPlayerInitiator => game.initiatorId == UserDataManager.Instance.id;

		/// <summary>
		/// Combines whose turn it is with which slot is local: the initiator moves when
		/// firstPlayerIsMoving is true, the joiner when it is false.
		/// </summary>
		public bool LocalPlayerIsMoving => game.firstPlayerIsMoving && LocalPlayerInitiator ||
		                                   !game.firstPlayerIsMoving && !LocalPlayerInitiator;

		[SerializeField] private CanvasGroup lowInfoCanvasGroup;
		[SerializeField] private CanvasGroup highInfoCanvasGroup;
		[SerializeField] private CanvasGroup lowButtonCanvasGroup;
		[SerializeField] private CanvasGroup highButtonCanvasGroup;

		[SerializeField] private GameObject hiSelectedImage;
		[SerializeField] private GameObject loSelectedImage;

		[SerializeField] private Text movesIndexText;

		/// <summary>
		/// Write-only toggle that lights exactly one of the two choice images; ResetRateSelection
		/// is the only way to clear both.
		/// </summary>
		private bool HiSelected
		{
			set
			{
				hiSelectedImage.SetActive(value);
				loSelectedImage.SetActive(!value);
			}
		}

		private void ResetRateSelection()
		{
			hiSelectedImage.SetActive(false);
			loSelectedImage.SetActive(false);
		}

		private void Start()
		{
			// The id is stored as a string; if it is not a valid number, Int64.Parse throws and
			// the rest of Start, including the join message, does not run.
			gameId = Int64.Parse(PlayerPrefs.GetString("lastHighLowGameId"));

			ui.GameId = gameId;
			ui.FirstPlayerAmount = 0;
			ui.SecondPlayerAmount = 0;

			var gameSalt = new GameSalt();
			var gameSaltStr = PlayerPrefs.GetString("gameSalt", "");
			if (!String.IsNullOrEmpty(gameSaltStr))
			{
				gameSalt = JsonUtility.FromJson<GameSalt>(gameSaltStr);
			}

			// A salt is reused only while the saved record belongs to this game id; a new game id
			// gets a fresh 32-length salt that is persisted at once, so a restart of the same game
			// sends the same salt again.
			var salt = gameSalt.salt;
			if (gameSalt.gameId != gameId)
			{
				gameSalt.salt = salt = global::RngController.GenSalt(32);
				gameSalt.gameId = gameId;
				PlayerPrefs.SetString("gameSalt", JsonUtility.ToJson(gameSalt));
				PlayerPrefs.Save();
			}

			// Announces the player to the server together with the salt; StartRevengeGame re-runs
			// this whole method for the new game id.
			SendGameMessage(AMQPMessagesCodes.PLAYER_IN_GAME, salt);
		}

		private void OnDestroy()
		{
			// Undoes the subscriptions made on the first UpdateGameState.
			ui.rateSlider.onSliderValueSelected -= RateWasChanged;
			ui.rateSlider.onPointerUp -= RateSelectionSliderPointerUp;
		}

		private float pingTimer = 0;

		private void Update()
		{
			if (!AMQPConnectionManager.Instance.IsConnected)
			{
				return;
			}

			// The timer only advances while connected, so after a reconnect the next ping waits
			// out whatever part of the two seconds was left.
			pingTimer += Time.deltaTime;
			if (pingTimer >= 2f)
			{
				pingTimer = 0;
				SendGameMessage(AMQPMessagesCodes.PING);
			}
		}

		private bool opponentWasDisconnected = false;

		public TextTimer rngTimer;
		public ClientTextTimer moveTimer;

		/// <summary>
		/// Handles one full game snapshot. Order matters: the previous state is captured before the
		/// snapshot replaces this.game, and the state switch reads opponentWasDisconnected before
		/// CheckOpponentConnection refreshes it near the end, so a reconnection is detected against
		/// the flag from the previous snapshot.
		/// </summary>
		public void UpdateGameState(Game game)
		{
			if (!gameStarted)
			{
				gameStarted = true;
				ui.rateSlider.onSliderValueSelected += RateWasChanged;
				ui.rateSlider.onPointerUp += RateSelectionSliderPointerUp;
				ui.rateSlider.SetMinMaxValues(1, game.bank);
				ui.rateSlider.SetAnimatedValue(game.playerRate);
			}

			var prevGameState = this.game.gameState;
			this.game = game;

			// Status 0 is treated as an ongoing game here, so a leftover game-over popup is closed
			// when a new match (for example a revenge game) starts.
			if (game.status == 0)
			{
				if (ui.gameOverPopup.gameObject.activeInHierarchy)
					ui.gameOverPopup.Hide();
			}

			if (game.gameState == GameState.InitiatorRevenge || game.gameState == GameState.JoinRevenge)
			{
				// The side that asked for revenge sees a waiting indicator; the other side gets a
				// ten-second confirm dialog, shown only if it is not already open.
				if ((LocalPlayerInitiator && game.gameState == GameState.InitiatorRevenge) ||
				    (!LocalPlayerInitiator && game.gameState == GameState.JoinRevenge))
				{
					ui.revengeWaiting.Show();
				}
				else
				{
					if (!ui.confirmDialogPopup.gameObject.activeInHierarchy)
						ui.confirmDialogPopup.ShowDialog(LocalizationManager.LangDictionary["Revenge"],
							LocalizationManager.LangDictionary["Different.OpponentOffersRevenge"],
							RevengeConfirm, RevengeDecline, 10);
				}
			}
			else
			{
				if (game.gameState == GameState.GameEnded)
				{
					// Leaving a revenge state for GameEnded means the revenge fell through; the
					// message blames a disconnect first, and a refusal is shown only to the player
					// who asked.
					if (prevGameState == GameState.InitiatorRevenge || prevGameState == GameState.JoinRevenge)
					{
						var localRevengeRequested =
							(LocalPlayerInitiator && prevGameState == GameState.InitiatorRevenge) ||
							(!LocalPlayerInitiator && prevGameState == GameState.JoinRevenge);

						if (!OpponentConnected(game))
						{
							ui.infoPopup.ShowDialog(LocalizationManager.LangDictionary["Different.RevengeCancellation"],
								LocalizationManager.LangDictionary["OpponentDisconnected"]);
						}
						else if (localRevengeRequested)
						{
							ui.infoPopup.ShowDialog(LocalizationManager.LangDictionary["Different.RevengeCancellation"],
								LocalizationManager.LangDictionary["OpponentRefused"]);
						}
					}
				}

				ui.revengeWaiting.Hide();
			}

			// Shows a one-based move number capped at the total, e.g. currentMoveIndex 9 of 10
			// shows 10, and index 10 still shows 10.
			movesIndexText.text = LocalizationManager.LangDictionary["Move"] + " " +
			                      Mathf.Min(game.currentMoveIndex + 1, game.numberOfMoves) +
			                      LocalizationManager.LangDictionary["From"] + game.numberOfMoves;

			// The rate slider is usable only by the moving player during Bet and only while status
			// is neither 1 nor 2.
			var rateSliderInteractable = game.status != 1 && game.status != 2 &&
			                             (game.gameState == GameState.Bet && LocalPlayerIsMoving);
			ui.rateSlider.interactable = rateSliderInteractable;
			if (game.gameState == GameState.Bet)
			{
				UpdateMaxSliderValue();
			}

			if (rateSliderInteractable && ApplicationSettings.GetAutoAddMoneyOption())
			{
				AutoAddMoney();
			}

			//Current money owned by players
			if (game.gameState == GameState.Result)
			{
				// In Result the balances animate after two seconds, matching the ShowResult popup
				// that the switch below schedules at two seconds.
				Invoke(nameof(UpdatePlayersAmount), 2f);
			}
			else
			{
				UpdatePlayersAmount();
			}

			//remove user selection from UI
			if (game.gameState == GameState.OpponentRoll)
			{
				ResetRateSelection();
			}

			if (game.gameState != GameState.OpponentWaiting)
			{
				// Player cards are filled once per controller; participants that are neither
				// initiator nor gamer are skipped.
				if (!playersInfoWasSet)
				{
					playersInfoWasSet = true;

					foreach (var participant in game.participants)
					{
						if (participant.initiator)
							ui.SetupPlayerInfo(true, participant);
						else if (participant.gamer)
							ui.SetupPlayerInfo(false, participant);
					}
				}

				UpdateMoveText();
			}
			//dice
			ShowDices();

			// The combined RNG salt is first player's salt followed by second player's; local
			// numbers are resent only once both commit hashes and the local numbers are present.
			global::RngController.GameRngSalt = game.firstPlayerSalt + game.secondPlayerSalt;
			var opponentRngHash = (LocalPlayerInitiator ? game.secondPlayerRngHash : game.firstPlayerRngHash);
			var localPlayerRngHash = (LocalPlayerInitiator ? game.firstPlayerRngHash : game.secondPlayerRngHash);
			if (opponentRngHash != "" && localPlayerRngHash != "" && rngController.localNumbers != "")
			{
				rngController.SendRngNumbers();
			}

			var opponentConnected = OpponentConnected(game);

			if (game.gameState == GameState.OpponentWaiting)
			{
				ui.opponentWaitingPopup.Show();
			}
			else if (ui.opponentWaitingPopup.gameObject.activeSelf)
			{
				ui.opponentWaitingPopup.Hide();
			}

			if (game.gameState != GameState.OpponentConfirmation)
			{
				ui.playerConfirmationPopup.gameObject.SetActive(false);
				ui.playerConfirmationWaiting.Hide();
			}

			// Leaving a replenishment state cancels the delayed replenishment popups so a pending
			// Invoke cannot reopen a dialog for a finished state.
			if (ui.addMoneyWaitingPopup.gameObject.activeSelf && game.gameState != GameState.InitiatorReplenishment &&
			    game.gameState != GameState.JoinReplenishment)
			{
				CancelInvoke("ShowInitiatorReplenishment");
				CancelInvoke("ShowJoinReplenishment");
				ui.addMoneyWaitingPopup.Hide();
			}

			// Reacts only to a state change or to the opponent coming back, so repeated snapshots
			// in the same state do not replay sounds, popups or delayed results.
			if (prevGameState != game.gameState || (opponentConnected && opponentWasDisconnected))
			{
				switch (game.gameState)
				{
					case GameState.OpponentWaiting:
						break;
					case GameState.OpponentConfirmation:
					{
						// Only the initiator is asked to accept the joining opponent; the
						// opponent's card falls back to empty values if no opponent participant is
						// found.
						if (game.initiatorId == UserDataManager.Instance.id)
						{
							var avatar = "";
							var nickName = "";
							float balance = 0;

							var opponentParticipant = game.GetOpponentParticipant();
							if (opponentParticipant != null)
							{
								avatar = opponentParticipant.avatar;
								nickName = opponentParticipant.nickname;
								balance = opponentParticipant.balance;
							}

							UnityEngine.Object.FindObjectOfType<SoundSheduler>().PlayOneShotSound("xylophone_affirm", 1f);
							ui.playerConfirmationPopup.Show(avatar, nickName, balance);
						}
						else
						{
							ui.playerConfirmationWaiting.Show();
						}

						break;
					}
					case GameState.OpponentRoll:
						OpponentRoll();
						break;
					case GameState.Bet:
						CheckBetAllow();
						break;
					case GameState.MovingPlayerRoll:
						SetBet(game.highSelected);
						break;
					case GameState.Result:
						Invoke("ShowResult", 2f);
						break;
					// Both replenishment states show the round result first at two seconds and
					// then the top-up dialog at four; the dialogs check the state again when they
					// fire.
					case GameState.InitiatorReplenishment:
						Invoke("ShowResult", 2f);
						Invoke("ShowInitiatorReplenishment", 4f);
						break;
					case GameState.JoinReplenishment:
						Invoke("ShowResult", 2f);
						Invoke("ShowJoinReplenishment", 4f);
						break;
				}
			}

			if (game.gameState == GameState.Bet)
			{
				// Because IsConnected is part of the test, the move timer is restarted on every
				// Bet snapshot while connected, not only on state changes.
				if ((prevGameState != game.gameState) || (opponentWasDisconnected && opponentConnected) ||
				    AMQPConnectionManager.Instance.IsConnected)
				{
					ResumeMoveTimer();
				}
			}
			else
			{
				moveTimer.gameObject.SetActive(false);
			}

			CheckOpponentConnection();
			if (opponentWasDisconnected)
			{
				moveTimer.gameObject.SetActive(false);
			}

			CheckAddButton();

			// Retries a bet whose publish threw earlier, using the rate and side saved in SendBet.
			if (sendBetOnReconnect)
			{
				SendBet(currentRate, currentHighSelected);
			}
		}

		/// <summary>
		/// Starts the 20-second move timer on the mover's dice label; when it runs out AutoMove is
		/// called, which acts only if the local player is moving.
		/// </summary>
		private void ResumeMoveTimer()
		{
			var moverDicesText = game.firstPlayerIsMoving ? ui.firstPlayerDicesText : ui.secondPlayerDicesText;

			var isMoving =
				(game.firstPlayerIsMoving && LocalPlayerInitiator) ||
				(!game.firstPlayerIsMoving && !LocalPlayerInitiator);

			moveTimer.StartTimer(moverDicesText.gameObject, 20, AutoMove, isMoving);
		}

		/// <summary>
		/// Sets the add-money button: AutoMove when auto top-up is on, Off when the local balance
		/// already reaches the bank, Default otherwise. Both values are cast to int first, so bank
		/// 100 with balance 99.5 compares 100 with 99 and stays Default.
		/// </summary>
		public void CheckAddButton()
		{
			var button = FindObjectOfType<AddMoneyButton>();

			if (ApplicationSettings.GetAutoAddMoneyOption())
			{
				button.State = AddMoneyButtonState.AutoMove;
				return;
			}

			var currentPlayerBalance =
				(int) (LocalPlayerInitiator ? game.firstPlayerAmount : game.secondPlayerAmount);

			if (((int) game.bank - currentPlayerBalance) <= 0)
			{
				button.State = AddMoneyButtonState.Off;
				return;
			}

			button.State = AddMoneyButtonState.Default;
		}

		/// <summary>
		/// Stops any running money animation before starting new ones so the two counters do not
		/// overlap.
		/// </summary>
		private void UpdatePlayersAmount()
		{
			ui.StopMoneyAnimation();
			ui.AnimateMoney(true, game.firstPlayerAmount);
			ui.AnimateMoney(false, game.secondPlayerAmount);
		}

		/// <summary>
		/// Uses the first participant that is a gamer and not the local user; if there is none, the
		/// opponent is reported as connected.
		/// </summary>
		private bool OpponentConnected(Game game)
		{
			foreach (var participant in game.participants)
			{
				if (participant.gamer && participant.user_id != UserDataManager.Instance.id)
				{
					return participant.connected;
				}
			}

			return true;
		}

		/// <summary>
		/// For the mover, each side is enabled only if its payout fits in the opponent's amount and
		/// in the bank and the rate fits in the mover's own amount. An infinite payout (rolled 2 or
		/// 12) always fails. The watching player gets both buttons dimmed and disabled, with only
		/// the chosen side's info lit during MovingPlayerRoll.
		/// </summary>
		private void CheckBetAllow()
		{
			if (LocalPlayerIsMoving)
			{
				if (game.firstPlayerIsMoving)
				{
					var allowBet = LowWin <= game.secondPlayerAmount &&
					               game.playerRate <= game.firstPlayerAmount &&
					               LowWin <= game.bank;

					lowInfoCanvasGroup.alpha = lowButtonCanvasGroup.alpha = allowBet ? 1f : .2f;
					lowButtonCanvasGroup.interactable = allowBet;

					allowBet = HighWin <= game.secondPlayerAmount && game.playerRate <= game.firstPlayerAmount &&
					           HighWin <= game.bank;

					highInfoCanvasGroup.alpha = highButtonCanvasGroup.alpha = allowBet ? 1f : .2f;
					highButtonCanvasGroup.interactable = allowBet;
				}
				else
				{
					var allowBet = LowWin <= game.firstPlayerAmount && game.playerRate <= game.secondPlayerAmount &&
					               LowWin <= game.bank;

					lowInfoCanvasGroup.alpha = lowButtonCanvasGroup.alpha = allowBet ? 1f : .2f;
					lowButtonCanvasGroup.interactable = allowBet;

					allowBet = HighWin <= game.firstPlayerAmount && game.playerRate <= game.secondPlayerAmount &&
					           HighWin <= game.bank;

					highInfoCanvasGroup.alpha = highButtonCanvasGroup.alpha = allowBet ? 1f : .2f;
					highButtonCanvasGroup.interactable = allowBet;
				}
			}
			else
			{
				lowInfoCanvasGroup.alpha = game.gameState == GameState.MovingPlayerRoll && !game.highSelected ? 1f : .2f;
				highInfoCanvasGroup.alpha = game.gameState == GameState.MovingPlayerRoll && game.highSelected ? 1f : .2f;
				lowButtonCanvasGroup.alpha = highButtonCanvasGroup.alpha = .2f;
				lowButtonCanvasGroup.interactable = highButtonCanvasGroup.interactable = false;
			}
		}

		private void UpdateMoveText()
		{
			ui.HighlightMovePlayer(game.firstPlayerIsMoving);
		}

		/// <summary>
		/// Clears the previous round before the opponent's roll: cancels pending reroll and result
		/// popups, zeroes both dice totals and both payouts.
		/// </summary>
		private void OpponentRoll()
		{
			CancelInvoke("ShowRerollInfo");
			CancelInvoke("ShowResult");
			ui.winPopup.Hide();
			FirstPlayerDices = SecondPlayerDices = 0;
			firstPlayerDiceController.Hide();
			secondPlayerDiceController.Hide();
			HighWin = 0;
			LowWin = 0;
		}

		private bool movingPlayerWin;

		/// <summary>
		/// The local player wins when they moved and the mover won, or they watched and the mover
		/// lost; movingPlayerWin comes from ShowDices.
		/// </summary>
		private void ShowResult()
		{
			var win = (LocalPlayerIsMoving && movingPlayerWin) ||
			              (!LocalPlayerIsMoving && !movingPlayerWin);

			ui.winPopup.Show(win, LocalPlayerIsMoving, game.playerRate, game.winning, game.currentMoveIndex,
				game.numberOfMoves, game.commission);
		}

		/// <summary>
		/// Runs four seconds after the state change and returns if the state has moved on. The
		/// initiator is offered at most the gap to the bank, limited by their balance and cut to
		/// whole units, e.g. balance 50.5, bank 100, amount 30 gives min(50.5, 70) = 50.
		/// </summary>
		private void ShowInitiatorReplenishment()
		{
			if (game.gameState != GameState.InitiatorReplenishment)
			{
				return;
			}

			moveTimer.gameObject.SetActive(false);
			ui.winPopup.Hide();

			if (LocalPlayerInitiator)
			{
				var initiatorBalance = game.GetInitiatorParticipant().balance;
				int minRecharge = 1;

				var currentBank = LocalPlayerInitiator ? game.firstPlayerAmount : game.secondPlayerAmount;
				var recharge = (int) Truncate(Mathf.Min(initiatorBalance, game.bank - currentBank));

				if (ApplicationSettings.GetAutoAddMoneyOption())
				{
					AddMoneyRequest(recharge);
				}
				else
				{
					ui.addMoneyWithTimerPopup.Show(minRecharge, recharge, recharge, game.currency);
				}
			}
			else
			{
				ui.addMoneyWaitingPopup.Show();
			}
		}

		/// <summary>
		/// Mirror of the initiator case for the joining player, who gets the offer while the
		/// initiator waits.
		/// </summary>
		private void ShowJoinReplenishment()
		{
			if (game.gameState != GameState.JoinReplenishment)
			{
				return;
			}

			moveTimer.gameObject.SetActive(false);
			ui.winPopup.Hide();

			if (LocalPlayerInitiator)
			{
				ui.addMoneyWaitingPopup.Show();
			}
			else
			{
				var balance = game.GetOpponentParticipant().balance;
				int minRecharge = 1;

				var currentBank = LocalPlayerInitiator ? game.firstPlayerAmount : game.secondPlayerAmount;
				var recharge = (int) Truncate(Mathf.Min(balance, game.bank - currentBank));

				if (ApplicationSettings.GetAutoAddMoneyOption())
				{
					AddMoneyRequest(recharge);
				}
				else
				{
					ui.addMoneyWithTimerPopup.Show(minRecharge, recharge, recharge, game.currency);
				}
			}
		}

		public void ExitGameButtonAction()
		{
			ui.exitPopup.Show(LocalPlayerInitiator ? game.firstPlayerAmount : game.secondPlayerAmount);
		}

		public void SendForceEndGameMessage()
		{
			SendGameMessage(AMQPMessagesCodes.FORCE_END_GAME);
		}

		public void SendCancelGameMessage()
		{
			SendGameMessage(AMQPMessagesCodes.CANCEL_GAME);
		}

		public void SendTimerExpireMessage()
		{
			SendGameMessage(AMQPMessagesCodes.WAIT_PLAYER_TIMER_EXPIRE);
		}

		/// <summary>
		/// Common envelope for all outgoing game messages: action code, game id, last game
		/// currency, user hash and an optional text payload, published to the same incoming queue.
		/// </summary>
		public void SendGameMessage(int actionId, string content = "")
		{
			var messageJson = JsonUtility.ToJson(new GameMessageData
			{
				action_id = actionId,
				game_id = gameId,
				currency = GameUtil.GetLastGameCurrency(),
				user_hash = user_hash,
				content = content
			});

			AMQPConnectionManager.Instance.Publish(AMQPConnectionManager.ralvevexIncomingQueue, messageJson);
		}

		/// <summary>
		/// Clears the stored game id so the game is not resumed later. A cancel by the initiator
		/// shows the cancelled popup after three seconds and returns to the menu after five; every
		/// other reason shows the summary after three seconds.
		/// </summary>
		public void GameOver(int endGameReason)
		{
			game.endGameReason = endGameReason;
			moveTimer.gameObject.SetActive(false);

			if (ui.addMoneyWaitingPopup.gameObject.activeSelf)
				ui.addMoneyWaitingPopup.Hide();

			PlayerPrefs.SetString("lastHighLowGameId", "");

			switch (endGameReason)
			{
				case HighLowEndGameReason.CANCEL_BY_INITIATOR:
					Invoke(nameof(DelayedGameCancelled), 3);
					Invoke(nameof(ExitToMenu), 5);
					break;

				default:
					ui.SetEndGameMessage(endGameReason);
					Invoke(nameof(DelayedGameOver), 3);
					break;
			}
		}

		/// <summary>
		/// Each player's result is final amount minus reserved amount; the initiator wins only with
		/// a strictly larger result, so a tie is shown as a win for the other player. A loser is
		/// labelled as having left only when the end reason names their own slot.
		/// </summary>
		private void DelayedGameOver()
		{
			ui.winPopup.Hide();
			var firstPlayerResult = game.firstPlayerAmount - game.firstPlayerReservedAmount;
			var secondPlayerResult = game.secondPlayerAmount - game.secondPlayerReservedAmount;

			var winnerIsInitiator = firstPlayerResult > secondPlayerResult;

			var firstPlayer = game.GetInitiatorParticipant();
			var secondPlayer = game.GetOpponentParticipant();
			var isInitiatorPlayer = UserDataManager.Instance.id == firstPlayer.user_id;

			var firstPlayerReason = winnerIsInitiator ? LocalizationManager.LangDictionary["Wins2"] :
				game.endGameReason == HighLowEndGameReason.FIRST_PLAYER_LEFT_GAME ? LocalizationManager.LangDictionary["LeftTheGame"] : LocalizationManager.LangDictionary["Loses"];

			var secondPlayerReason = !winnerIsInitiator ? LocalizationManager.LangDictionary["Wins2"] :
				game.endGameReason == HighLowEndGameReason.SECOND_PLAYER_LEFT_GAME ? LocalizationManager.LangDictionary["LeftTheGame"] : LocalizationManager.LangDictionary["Loses"];

			var opponent = game.GetInitiatorParticipant().user_id == UserDataManager.Instance.id
				? game.GetOpponentParticipant()
				: game.GetInitiatorParticipant();


			ui.gameOverPopup.FillInfo(game.currentMoveIndex, game.numberOfMoves, winnerIsInitiator,
				firstPlayer.nickname, firstPlayer.avatar, firstPlayerReason, game.firstPlayerAmount,
				firstPlayerResult,
				secondPlayer.nickname, secondPlayer.avatar, secondPlayerReason, game.secondPlayerAmount,
				secondPlayerResult, isInitiatorPlayer,
				game.tournamentPlayers.Contains(UserDataManager.Instance.id),
				game.tournamentPlayers.Contains(opponent.user_id));

			// The four hash error reasons append their numeric code to the localized text; other
			// reasons clear the error line.
			if (game.endGameReason == HighLowEndGameReason.FIRST_PLAYER_HASH_REPLACE_ERROR || game.endGameReason == HighLowEndGameReason.SECOND_PLAYER_HASH_REPLACE_ERROR ||
			    game.endGameReason == HighLowEndGameReason.FIRST_PLAYER_HASH_COMPARSION_ERROR || game.endGameReason == HighLowEndGameReason.SECOND_PLAYER_HASH_COMPARSION_ERROR)
			{
				ui.gameOverPopup.gameOverErrorText.text = LocalizationManager.LangDictionary["Different.GameCompletedWithCode"] +
				                                          game.endGameReason;
			}
			else
			{
				ui.gameOverPopup.gameOverErrorText.text = "";
			}

			PlayWinningSound((winnerIsInitiator && LocalPlayerInitiator) || (!winnerIsInitiator && !LocalPlayerInitiator));
			// The money sound starts one second after the win or lose sound and PlayMoneySound
			// stops it two seconds later.
			Invoke(nameof(PlayMoneySound), 1f);
		}

		private void PlayWinningSound(bool localPlayerWin)
		{
			if (localPlayerWin)
			{
				FindObjectOfType<SoundSheduler>().PlayOneShotSound("soundConfetti", 1f);
			}
			else
			{
				FindObjectOfType<SoundSheduler>().PlayOneShotSound("lose", 1);
			}
		}

		private void PlayMoneySound()
		{
			FindObjectOfType<SoundSheduler>().PlayOneShotSound("money", 1);
			Invoke(nameof(StopMoneySound), 2f);
		}

		private void StopMoneySound()
		{
			FindObjectOfType<SoundSheduler>().StopSound("money", false);
		}

		private void DelayedGameCancelled()
		{
			ui.opponentWaitingPopup.Hide();
			ui.gameCancelledPopup.Show();
		}

		public void ExitToMenu()
		{
			SceneManager.LoadScene("menu");
		}

		public void RevengeRequest()
		{
			SendGameMessage(AMQPMessagesCodes.REVENGE_REQUEST);
		}

		public void RevengeDecline()
		{
			SendGameMessage(AMQPMessagesCodes.REVENGE_DECLINE);
		}

		public void RevengeConfirm()
		{
			SendGameMessage(AMQPMessagesCodes.REVENGE_CONFIRM);
		}

		/// <summary>
		/// Stores the new id before calling Start, since Start reads the id back from PlayerPrefs
		/// and then rejoins with a fresh salt.
		/// </summary>
		public void StartRevengeGame(long gameId)
		{
			this.gameId = gameId;
			PlayerPrefs.SetString("lastHighLowGameId", gameId.ToString());
			PlayerPrefs.Save();

			Start();
		}

		/// <summary>
		/// Error codes other than the four handled here only hide the waiting indicator.
		/// </summary>
		public void CancelRevengeGame(int errorCode, string content)
		{
			ui.revengeWaiting.Hide();

			if (errorCode == AMQPMessagesCodes.GAME_NOT_EXISTS)
			{
				ui.infoPopup.ShowDialog(LocalizationManager.LangDictionary["Different.RevengeCancellation"],
					LocalizationManager.LangDictionary["Different.OpponentCameOut"]);
			}
			else if (errorCode == AMQPMessagesCodes.NO_FUNDS)
			{
				ui.infoPopup.ShowDialog(LocalizationManager.LangDictionary["Different.RevengeCancellation"],
					LocalizationManager.LangDictionary["Different.OnePlayerNoFunds"]);
			}
			else if (errorCode == ResponseCodes.UNDER_CONSTRUCTION)
			{
				ui.infoPopup.ShowDialog(LocalizationManager.LangDictionary["Different.RevengeCancellation"],
					LocalizationManager.LangDictionary["ResponseCodes.UNDER_CONSTRUCTION"] + content, 10, () => { Application.Quit(); });
			}
			else if (errorCode == ResponseCodes.UNDER_CONSTRUCTION_BI)
			{
				ui.infoPopup.ShowDialog(LocalizationManager.LangDictionary["Different.RevengeCancellation"],
					LocalizationManager.LangDictionary["UNDER_CONSTRUCTION_BI"] + content, 10, ExitToMenu);
			}
		}

		/// <summary>
		/// Cancelling first keeps only the latest request pending, so a second call within the
		/// delay replaces the first.
		/// </summary>
		public void ShowRngSlider(float delay, int genIndex)
		{
			rngController.SetGenIndex(genIndex);
			CancelInvoke("_ShowRngSlider");
			Invoke("_ShowRngSlider", delay);
		}

		private bool showRngInput;

		/// <summary>
		/// With auto random on, 1000 random characters are submitted at once with no timer.
		/// Otherwise a text input gets five seconds when it is both available to the user and
		/// enabled, and the slider gets three.
		/// </summary>
		private void _ShowRngSlider()
		{
			if (ApplicationSettings.GetAutoRandomOption())
			{
				RngValueSelected(global::RngController.GetRandomChars(1000));
				return;
			}

			showRngInput = SingletonBehaviour<UserDataManager>.Instance.rngInputAvailable &&
			               ApplicationSettings.GetRngInputOption();

			var time = showRngInput ? 5f : 3f;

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
				randomSlider.onSliderValueSelected = RngValueSelected;
			}

			rngTimer.StartTimer(LocalPlayerInitiator ? ui.firstPlayerTimer : ui.secondPlayerTimer, Time.time, time,
				RndTimerExpire);
		}

		/// <summary>
		/// On timeout an empty text input is replaced by random characters of length 1 to 999 (the
		/// integer Random.Range excludes its upper bound); the slider submits whatever its current
		/// value is.
		/// </summary>
		private void RndTimerExpire()
		{
			if (showRngInput)
			{
				var input = randomInput.Value;
				if (String.IsNullOrEmpty(input))
				{
					input = global::RngController.GetRandomChars(UnityEngine.Random.Range(1, 1000));
				}

				randomInput.Hide(false);
				RngValueSelected(input);
			}
			else
			{
				randomSlider.Hide(false);
				RngValueSelected(randomSlider.randomCharsAndNumber);
			}
		}

		/// <summary>
		/// Stops the RNG timer and hands the characters to the RNG controller, which sends the
		/// hash.
		/// </summary>
		private void RngValueSelected(string randomChars)
		{
			rngTimer.gameObject.SetActive(false);
			rngController.SendRngHash(randomChars);
		}

		/// <summary>
		/// Decodes both dice pairs from the RNG data; a null decode hides that side and counts as
		/// sum 0. The slot shown as first player's dice takes rng_result_2 while the first player
		/// is moving and rng_result_1 otherwise.
		/// </summary>
		public void ShowDices()
		{
			var firstPlayerData = GameUtil.GetDices(game.firstPlayerIsMoving
				? game.gameRngData.rng_result_2
				: game.gameRngData.rng_result_1);

			var firstPlayerSum = firstPlayerData == null ? 0 : firstPlayerData[0] + firstPlayerData[1];

			var secondPlayerData = GameUtil.GetDices(game.firstPlayerIsMoving
				? game.gameRngData.rng_result_1
				: game.gameRngData.rng_result_2);

			var secondPlayerSum = secondPlayerData == null ? 0 : secondPlayerData[0] + secondPlayerData[1];

			if (firstPlayerData == null)
			{
				firstPlayerDiceController.Hide();
			}
			else
			{
				FirstPlayerDices = firstPlayerSum;
				firstPlayerDiceController.RotateAll(firstPlayerData[0], firstPlayerData[1]);
			}

			if (secondPlayerData == null)
			{
				secondPlayerDiceController.Hide();
			}
			else
			{
				SecondPlayerDices = secondPlayerData[0] + secondPlayerData[1];
				secondPlayerDiceController.RotateAll(secondPlayerData[0], secondPlayerData[1]);
			}

			var movablePlayerValue = game.firstPlayerIsMoving ? firstPlayerSum : secondPlayerSum;
			var opponentPlayerValue = game.firstPlayerIsMoving ? secondPlayerSum : firstPlayerSum;

			// An opponent total of 2 or 12 leaves movingPlayerWin unchanged.
			if (opponentPlayerValue == 2 || opponentPlayerValue == 12)
			{
				return;
			}

			// With both totals known the mover wins on a strict beat in the chosen direction, e.g.
			// high with 9 against 6; a tie is a loss. With a total missing, only the payouts are
			// recalculated.
			if (firstPlayerSum != 0 && secondPlayerSum != 0)
			{
				movingPlayerWin = (game.highSelected && movablePlayerValue > opponentPlayerValue) ||
				                  (!game.highSelected && movablePlayerValue < opponentPlayerValue);
			}
			else
			{
				CalculateWin();
			}
		}

		/// <summary>
		/// Clears both hashes and the RNG data, shows the new roll on the opponent's dice during
		/// OpponentRoll and on the mover's dice otherwise, and forces the local state to
		/// OpponentRoll before the reroll popup shows at two seconds and hides at four.
		/// </summary>
		public void Reroll(int rngValue)
		{
			game.firstPlayerRngHash = "";
			game.secondPlayerRngHash = "";
			game.gameRngData = new GameRngData();
			bool firstPlayerRoll;

			if (game.gameState == GameState.OpponentRoll)
			{
				firstPlayerRoll = !game.firstPlayerIsMoving;
			}
			else
			{
				firstPlayerRoll = game.firstPlayerIsMoving;
			}

			var data = GameUtil.GetDices(rngValue);
			if (firstPlayerRoll)
			{
				FirstPlayerDices = data[0] + data[1];
				firstPlayerDiceController.RotateAll(data[0], data[1]);
			}
			else
			{
				SecondPlayerDices = data[0] + data[1];
				secondPlayerDiceController.RotateAll(data[0], data[1]);
			}

			game.gameState = GameState.OpponentRoll;
			Invoke("ShowRerollInfo", 2f);
			Invoke("HideRerollInfo", 4f);
		}

		public void ShowRerollInfo()
		{
			// Passes the non-mover's total and whether the two totals are equal.
			ui.rerollPopup.Show(game.firstPlayerIsMoving ? SecondPlayerDices : FirstPlayerDices, LocalPlayerIsMoving,
				firstPlayerDices == secondPlayerDices);
		}

		public void HideRerollInfo()
		{
			ui.rerollPopup.gameObject.SetActive(false);
		}

		/// <summary>
		/// Sends the rate to the server only when the slider is released, while RateWasChanged
		/// updates local payouts during the drag.
		/// </summary>
		private void RateSelectionSliderPointerUp(float rate)
		{
			var messageJson = JsonUtility.ToJson(new GameMessageData
			{
				action_id = AMQPMessagesCodes.PLAYER_RATE,
				game_id = gameId,
				currency = GameUtil.GetLastGameCurrency(),
				user_hash = user_hash,
				content = rate.ToString()
			});

			AMQPConnectionManager.Instance.Publish(AMQPConnectionManager.ralvevexIncomingQueue, messageJson);
		}

		private void RateWasChanged(float rate)
		{
			if (!LocalPlayerIsMoving) return;

			game.playerRate = rate;
			SetRate();
		}

		/// <summary>
		/// Applies a rate that arrived from the server, animating the slider and recomputing
		/// payouts and button states.
		/// </summary>
		public void SetRateFromMessage(float rate)
		{
			game.playerRate = rate;
			ui.rateSlider.SetAnimatedValue(rate);
			SetRate();
		}

		/// <summary>
		/// Recomputes payouts before reading highWin/lowWin, so game.winning matches the current
		/// rate.
		/// </summary>
		public void SetBet(bool highSelected)
		{
			HiSelected = highSelected;
			CalculateWin();
			CheckBetAllow();
			game.winning = highSelected ? highWin : lowWin;
		}

		private void SetRate()
		{
			CalculateWin();
			CheckBetAllow();
		}

		/// <summary>
		/// The rolled sum is always taken from rng_result_1; with no dice yet both payouts are
		/// reset to zero.
		/// </summary>
		private void CalculateWin()
		{
			var dice = GameUtil.GetDices(game.gameRngData.rng_result_1);

			if (dice == null)
			{
				LowWin = 0;
				HighWin = 0;
				return;
			}

			var winnings = CalculateWin(game.playerRate,dice[0] + dice[1]);
			LowWin = winnings[0];
			HighWin = winnings[1];
		}

		public static float[] CalculateWin(float bet, int rolledSum)
		{
			var winnings = new float[2];
			var lowWinNum = 0;
			var highWinNum = 0;

			// Counts two-dice combinations strictly above rolledSum (a low bet loses) and
			// strictly below it (a high bet loses); a tie counts for neither. Example: rolledSum = 7 gives
			// 15 combinations on each side, so both payouts equal the bet.
			for (var sum = 2; sum < 13; sum++)
			{
				if (sum > rolledSum)
				{
					lowWinNum += GetCombinationsCount(sum);
				}
				else if (sum < rolledSum)
				{
					highWinNum += GetCombinationsCount(sum);
				}
			}

			// Each payout is the ratio of the side's losing probability to its winning one, times
			// the bet. Example: rolledSum = 4 gives 30 combinations above and 3 below, so bet 10 pays low
			// 10*30/3 = 100 (99.99 once the float is truncated) and high 10*3/30 = 1. For rolledSum = 2 or
			// 12 one side never wins: its payout is infinity, which no amount can pay, so the
			// allow checks close it.
			var probL = (float) lowWinNum / 36;
			var probH = (float) highWinNum / 36;
			winnings[0] = probH > 0 ? Truncate(probL / probH * bet) : float.PositiveInfinity;
			winnings[1] = probL > 0 ? Truncate(probH / probL * bet) : float.PositiveInfinity;

			return winnings;
		}

		/// <summary>
		/// Hi and Low record the expected winning from the last computed payouts and send the bet
		/// at the current rate.
		/// </summary>
		public void Hi()
		{
			HiSelected = true;
			game.winning = highWin;
			SendBet(game.playerRate, true);
		}

		public void Low()
		{
			HiSelected = false;
			game.winning = lowWin;
			SendBet(game.playerRate, false);
		}

		private float currentRate;
		private bool currentHighSelected;

		/// <summary>
		/// Saves the rate and side before publishing so a failed publish can be retried from
		/// UpdateGameState; a successful call clears the retry flag.
		/// </summary>
		private void SendBet(float rate, bool highSelected)
		{
			sendBetOnReconnect = false;

			currentHighSelected = highSelected;
			currentRate = rate;

			var message = new PlayerBetMessageData
			{
				highSelected = highSelected,
				rate = rate,
				action_id = AMQPMessagesCodes.PLAYER_BET,
				game_id = gameId,
				currency = GameUtil.GetLastGameCurrency(),
				user_hash = user_hash
			};

			var messageJson = JsonUtility.ToJson(message);
			
			try
			{
				AMQPConnectionManager.Instance.Publish(AMQPConnectionManager.ralvevexIncomingQueue, messageJson);
			}
			catch (Exception e)
			{
				sendBetOnReconnect = true;
				Debug.LogError("Can't send bet! Exception: " + e.Message);
			}
		}

		private bool sendBetOnReconnect = false;

		/// <summary>
		/// Counts ordered pairs of die faces 1 to 6 with the given sum, e.g. 7 gives 6, 2 gives 1,
		/// and values outside 2 to 12 give 0.
		/// </summary>
		private static int GetCombinationsCount(int value)
		{
			var count = 0;

			for (var i = 1; i < 7; i++)
			{
				for (var j = 1; j < 7; j++)
				{
					if (j + i == value)
					{
						count++;
					}
				}
			}

			return count;
		}

		/// <summary>
		/// Cuts to two decimals toward zero because of the int cast, e.g. 12.349 becomes 12.34 and
		/// -1.239 becomes -1.23.
		/// </summary>
		public static float Truncate(float origin)
		{
			return ((int) (origin * 100)) / 100f;
		}

		private bool addMoneyRequestInProccess = false;

		/// <summary>
		/// Requests exactly the whole-unit gap between bank and current balance; nothing is sent if
		/// the balance already reaches the bank.
		/// </summary>
		private void AutoAddMoney()
		{
			var currentPlayerBalance = (int) (LocalPlayerInitiator ? game.firstPlayerAmount : game.secondPlayerAmount);
			var recharge = (int) game.bank - currentPlayerBalance;
			if (recharge <= 0) return;
			AddMoneyRequest(recharge);
		}

		/// <summary>
		/// The in-progress flag blocks repeated requests and is cleared only by ShowAddMoneyWindow.
		/// </summary>
		public void AddMoney()
		{
			if (ApplicationSettings.GetAutoAddMoneyOption() || addMoneyRequestInProccess)
				return;
			
			addMoneyRequestInProccess = true;
			
			var messageJson = JsonUtility.ToJson(new GameMessageData
			{
				action_id = AMQPMessagesCodes.ADD_MONEY_REQUEST,
				game_id = gameId,
				currency = GameUtil.GetLastGameCurrency(),
				user_hash = UserInfo.UserHash
			});

			AMQPConnectionManager.Instance.Publish(AMQPConnectionManager.ralvevexIncomingQueue, messageJson);
		}

		/// <summary>
		/// Offers the smaller of the gap to the bank and the available amount in whole units, e.g.
		/// bank 100, balance 40, available 75.8 gives min(75, 60) = 60; no dialog if either is
		/// below one.
		/// </summary>
		public void ShowAddMoneyWindow(float availableAmount)
		{
			addMoneyRequestInProccess = false;
			
			const int minRecharge = 1;
			var currentPlayerBalance = (int) (LocalPlayerInitiator ? game.firstPlayerAmount : game.secondPlayerAmount);
			var recharge = (int) game.bank - currentPlayerBalance;
			if (recharge <= 0) return;

			var maxRecharge = (int) Truncate(availableAmount);
			if (maxRecharge < 1) return;
			var availableToAdd = Mathf.Min(maxRecharge, recharge);
			ui.addMoneyPopup.Show(minRecharge, availableToAdd, availableToAdd, game.currency);
		}

		public void AddMoneyRequest(float value)
		{
			var messageJson = JsonUtility.ToJson(new GameMessageData
			{
				action_id = AMQPMessagesCodes.ADD_MONEY,
				game_id = gameId,
				currency = GameUtil.GetLastGameCurrency(),
				user_hash = UserInfo.UserHash,
				content = value.ToString()
			});

			AMQPConnectionManager.Instance.Publish(AMQPConnectionManager.ralvevexIncomingQueue, messageJson);
		}

		public void AddMoneyDecline()
		{
			var messageJson = JsonUtility.ToJson(new GameMessageData
			{
				action_id = AMQPMessagesCodes.ADD_MONEY_DECLINE,
				game_id = gameId,
				currency = GameUtil.GetLastGameCurrency(),
				user_hash = UserInfo.UserHash
			});

			AMQPConnectionManager.Instance.Publish(AMQPConnectionManager.ralvevexIncomingQueue, messageJson);
		}

		/// <summary>
		/// Updates only one side per call: if the first player's amount changed, a change to the
		/// second is ignored. Slider limits are recalculated afterwards since balances bound the
		/// bet.
		/// </summary>
		public void MoneyAdded(Game game)
		{
			var autoAddMoneyOption = ApplicationSettings.GetAutoAddMoneyOption();

			if (this.game.firstPlayerAmount != game.firstPlayerAmount)
			{
				this.game.firstPlayerAmount = game.firstPlayerAmount;
				ui.AnimateMoney(true, game.firstPlayerAmount, autoAddMoneyOption && LocalPlayerInitiator, LocalPlayerInitiator);
			}
			else if (this.game.secondPlayerAmount != game.secondPlayerAmount)
			{
				this.game.secondPlayerAmount = game.secondPlayerAmount;
				ui.AnimateMoney(false, game.secondPlayerAmount, autoAddMoneyOption && !LocalPlayerInitiator, !LocalPlayerInitiator);
			}

			UpdateMaxSliderValue();
		}

		/// <summary>
		/// Picks the more likely side (high when low pays more per unit) and raises the bet from 2
		/// while it stays within half the own amount, the chosen payout stays under half the
		/// opponent's amount and the bet stays within the bank, then steps back one. Example:
		/// rolled 4, both amounts and bank 100, high chosen: the loop exits at 51, so 50 is bet.
		/// </summary>
		public void AutoMove()
		{
			if (LocalPlayerIsMoving)
			{
				var dice = GameUtil.GetDices(game.gameRngData.rng_result_1);
				if (dice == null) return;

				var playerAmount = LocalPlayerInitiator ? game.firstPlayerAmount : game.secondPlayerAmount;
				var opponentPlayerAmount = LocalPlayerInitiator ? game.secondPlayerAmount : game.firstPlayerAmount;

				var winnings = CalculateWin(1, dice[0] + dice[1]);
				var lowWinning = winnings[0];
				var highWinning = winnings[1];
				var isHigh = lowWinning > highWinning;

				var bet = 1;

				float chosenWinning = 0;
				do
				{
					bet++;
					winnings = CalculateWin(bet, dice[0] + dice[1]);
					chosenWinning = isHigh ? winnings[1] : winnings[0];
				} while (bet <= playerAmount / 2f && chosenWinning < opponentPlayerAmount / 2f && bet <= game.bank);

				bet--;
				if (bet > 0)
				{
					// Moves the slider and reports the rate before sending the bet itself.
					ui.rateSlider.SetAnimatedValue(bet);
					RateSelectionSliderPointerUp(bet);
					if (isHigh)
					{
						SendBet(bet, true);
					}
					else
					{
						SendBet(bet, false);
					}
				}
			}
		}

		/// <summary>
		/// Finds the largest bet the mover can afford while at least one side's payout still fits
		/// in the opponent's amount, then caps it at the bank. Example: rolled 7 (payout equals
		/// bet), own 80, opponent 50, bank 100: the loop exits at 51, giving a maximum of 50.
		/// </summary>
		private void UpdateMaxSliderValue()
		{
			var dice = GameUtil.GetDices(game.gameRngData.rng_result_1);
			if (dice == null)
				return;
			var playerAmount = game.firstPlayerIsMoving ? game.firstPlayerAmount : game.secondPlayerAmount;
			var opponentPlayerAmount = game.firstPlayerIsMoving ? game.secondPlayerAmount : game.firstPlayerAmount;

			var bet = 1;

			float highWinning = 0;
			float lowWinning = 0;
			do
			{
				bet++;
				var winnings = CalculateWin(bet, dice[0] + dice[1]);
				lowWinning = winnings[0];
				highWinning = winnings[1];
			} while (bet <= playerAmount && (lowWinning <= opponentPlayerAmount || highWinning <= opponentPlayerAmount));

			bet--;
			if (bet == 0)
				return;

			var max = Mathf.Min(bet, game.bank);
			ui.rateSlider.UpdateMaxValue(max);
		}

		public void ConfirmOpponent()
		{
			var messageJson = JsonUtility.ToJson(new GameMessageData
			{
				action_id = AMQPMessagesCodes.CONFIRM_PLAYER,
				game_id = gameId,
				currency = GameUtil.GetLastGameCurrency(),
				user_hash = UserInfo.UserHash
			});

			AMQPConnectionManager.Instance.Publish(AMQPConnectionManager.ralvevexIncomingQueue, messageJson);
		}

		public void DeclineOpponent()
		{
			var messageJson = JsonUtility.ToJson(new GameMessageData
			{
				action_id = AMQPMessagesCodes.DECLINE_PLAYER,
				game_id = gameId,
				currency = GameUtil.GetLastGameCurrency(),
				user_hash = UserInfo.UserHash
			});

			AMQPConnectionManager.Instance.Publish(AMQPConnectionManager.ralvevexIncomingQueue, messageJson);
		}

		/// <summary>
		/// Raises the flag that makes the menu show the declined popup, and forgets the game id so
		/// it is not resumed.
		/// </summary>
		public void PlayerDeclined()
		{
			MenuPopupsController.showPlayerDeclineGamePopup = true;
			PlayerPrefs.DeleteKey("lastHighLowGameId");
			SceneManager.LoadScene("menu");
		}

		/// <summary>
		/// The player who left is always the opponent's slot: the second player when the local user
		/// is the initiator.
		/// </summary>
		public void OpponentDisconnectTimerExpire()
		{
			GameOver(LocalPlayerInitiator ? HighLowEndGameReason.SECOND_PLAYER_LEFT_GAME : HighLowEndGameReason.FIRST_PLAYER_LEFT_GAME);
		}

		/// <summary>
		/// Tracks disconnect and reconnect across snapshots; the disconnected popup appears only
		/// while status is 0, but the flag is set in any status.
		/// </summary>
		public void CheckOpponentConnection()
		{
			var opponentConnected = OpponentConnected(game);

			if (opponentWasDisconnected && opponentConnected)
			{
				opponentWasDisconnected = false;
				ui.opponentDisconnectedPopup.Hide();
			}
			else if (!opponentConnected)
			{
				opponentWasDisconnected = true;

				if (game.status == 0)
				{
					ui.opponentDisconnectedPopup.Show();
				}
			}
		}

		/// <summary>
		/// Stops the local move timer and closes the opponent-disconnected popup.
		/// </summary>
		public void LocalPlayerDisconnected()
		{
			moveTimer.gameObject.SetActive(false);
			ui.opponentDisconnectedPopup.Hide();
		}
	}
}
