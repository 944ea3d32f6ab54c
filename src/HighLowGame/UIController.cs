/*
 * Holds the references and display logic for a high/low game screen: player names, avatars, money,
 * dice, possible winnings, the turn highlight, timers and the game's popups. Several write-only
 * properties format a value straight into a label. High and low taps go to the GameController only
 * during betting on the local player's move. If a tournament lobby handler exists, its info,
 * last-reminder and confirm events are routed to popups here; they are unhooked on destroy. The
 * game-over text is chosen from an end reason code.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HighLowGame
{
    public class UIController : MonoBehaviour
    {
        /// <summary>
        /// May be null when no tournament lobby handler is in the scene; every use checks for that.
        /// </summary>
        TournamentLobbyMessagesHandler tMessagesHandler;

        public GameController gameController;

        public GameObject firstPlayerMoveHighlight;
        public GameObject secondPlayerMoveHighlight;

        public AvatarLoader firstPlayerAvatarLoader;
        public AvatarLoader secondlayerAvatarLoader;

        public Text firstPlayerNameText;
        public Text secondPlayerNameText;

        /// <summary>
        /// Write-only; setting it reformats the label through StringExtend.Amount, and nothing is
        /// stored.
        /// </summary>
        public float FirstPlayerAmount
        {
            set
            {
                firstPlayerMoneyText.text = StringExtend.Amount(value);
            }
        }
        public float SecondPlayerAmount
        {
            set
            {
                secondPlayerMoneyText.text = StringExtend.Amount(value);
            }
        }

        public Text firstPlayerMoneyText;
        public Text secondPlayerMoneyText;
        public MoneyChangedAnimation firstPlayerMoneyAnimation;
        public MoneyChangedAnimation secondPlayerMoneyAnimation;

        public Text firstPlayerDicesText;
        public Text secondPlayerDicesText;

        /// <summary>
        /// Possible winnings for each choice, shown through the same amount formatting.
        /// </summary>
        public float HighWin
        {
            set
            {
                highRateWinText.text = StringExtend.Amount(value);
            }
        }

        public float LowWin
        {
            set
            {
                lowRateWinText.text = StringExtend.Amount(value);
            }
        }

        public Text highRateWinText;
        public Text lowRateWinText;

        public Button hiButton;
        public Button loButton;

        public AddMoneyPopup addMoneyPopup;

        public AddMoneyWithTimerPopup addMoneyWithTimerPopup;

        public HighLowInfoPopup infoPopup;

        public HighLowConfirmDialog confirmDialogPopup;
        public HighLowConfirmDialog tournamentСonfirmDialogPopup;

        public Popup revengeWaiting;

        public WinPopup winPopup;

        public RateSlider rateSlider;

        public RerollPopup rerollPopup;

        public Popup opponentDisconnectedPopup;
        public Popup localPlayerDisconnectedPopup;
        public Popup opponentWaitingPopup;
        public Popup gameCancelledPopup;

        public GameOverPopup gameOverPopup;

        public ExitConfirmationPopup exitPopup;

        public Popup addMoneyWaitingPopup;

        public GameObject firstPlayerTimer;
        public GameObject secondPlayerTimer;

        public Text gameIdText;

        /// <summary>
        /// Shown as "ID: " followed by the number.
        /// </summary>
        public long GameId
        {
            set
            {
                gameIdText.text = "ID: " + value;
            }
        }

        public PlayerConfirmationPopup playerConfirmationPopup;

        public Popup playerConfirmationWaiting;

        public TopNotification topNotification;

        public TournamentWaitingPopup tWaitingPopup;

        public TournamentConfirmDialogHighLow tConfirmDialog;

        private void Start()
        {
            // This changes the frame rate for the whole application, not just this screen.
            Application.targetFrameRate = 30;
            hiButton.onClick.AddListener(HiButtonAction);
            loButton.onClick.AddListener(LoButtonAction);

			// The handler is looked up only once here; one created later is not hooked.
			tMessagesHandler = FindObjectOfType<TournamentLobbyMessagesHandler>();
			if (tMessagesHandler != null)
			{
				tMessagesHandler.showInfoPopup += infoPopup.ShowDialog;

				tMessagesHandler.tournamentLastReminder += tWaitingPopup.ShowWaitingPopup;

				tMessagesHandler.showTournamentConfirmDialog += tConfirmDialog.ShowTournamentConfirmDialog;
			}
		}

		/// <summary>
		/// Removes the same three handlers, so the lobby handler no longer calls popups on this
		/// destroyed screen.
		/// </summary>
		private void OnDestroy()
		{
			if (tMessagesHandler != null)
			{
				tMessagesHandler.showInfoPopup -= infoPopup.ShowDialog;

				tMessagesHandler.tournamentLastReminder -= tWaitingPopup.ShowWaitingPopup;

				tMessagesHandler.showTournamentConfirmDialog -= tConfirmDialog.ShowTournamentConfirmDialog;
			}
		}

        /// <summary>
        /// Exactly one of the two highlights is active at any time after this call.
        /// </summary>
        public void HighlightMovePlayer(bool firstPlayerMove)
        {
            firstPlayerMoveHighlight.SetActive(firstPlayerMove);
            secondPlayerMoveHighlight.SetActive(!firstPlayerMove);
        }

        /// <summary>
        /// Taps are ignored unless the game is in the Bet state and it is the local player's move.
        /// </summary>
        void HiButtonAction()
        {
            if (gameController.game.gameState != GameState.Bet || !gameController.LocalPlayerIsMoving)
                return;
            gameController.Hi();
        }

        void LoButtonAction()
        {
            if (gameController.game.gameState != GameState.Bet || !gameController.LocalPlayerIsMoving)
                return;
            gameController.Low();
        }

        /// <summary>
        /// Player one uses the first name and avatar slots; every other call goes to the second.
        /// </summary>
        public void SetupPlayerInfo(bool firstPlayer, Participant participant)
        {
            if (firstPlayer)
            {
                firstPlayerNameText.text = participant.nickname;
                firstPlayerAvatarLoader.LoadAvatar(participant.avatar);
            }
            else
            {
                secondPlayerNameText.text = participant.nickname;
                secondlayerAvatarLoader.LoadAvatar(participant.avatar);
            }
        }

        /// <summary>
        /// Zero or negative clears the label rather than showing 0.
        /// </summary>
        public int FirstPlayerDices
        {
            set
            {
                firstPlayerDicesText.text = value > 0 ? value.ToString() : "";
            }
        }

        public int SecondPlayerDices
        {
            set
            {
                secondPlayerDicesText.text = value > 0 ? value.ToString() : "";
            }
        }

        /// <summary>
        /// Unknown reason codes keep the generic game-over text.
        /// </summary>
        public void SetEndGameMessage(int endGameReason)
        {
            string message = LocalizationManager.LangDictionary["GameOver2"];
            switch (endGameReason)
            {
                case HighLowEndGameReason.OUT_OF_MOVES:
                    message = LocalizationManager.LangDictionary["EndedUpMoves"];
                    break;
                case HighLowEndGameReason.FIRST_PLAYER_OUT_OF_MONEY:
                    message = LocalizationManager.LangDictionary["FirstRanOutFunds"];
                    break;
                case HighLowEndGameReason.SECOND_PLAYER_OUT_OF_MONEY:
                    message = LocalizationManager.LangDictionary["SecondRanOutFunds"];
                    break;
                case HighLowEndGameReason.FIRST_PLAYER_OUT_OF_MONEY_FOR_BET:
                    message = LocalizationManager.LangDictionary["FirstNoMoneyForMove"];
                    break;
                case HighLowEndGameReason.SECOND_PLAYER_OUT_OF_MONEY_FOR_BET:
                    message = LocalizationManager.LangDictionary["SecondNoMoneyForMove"];
                    break;
                case HighLowEndGameReason.FIRST_PLAYER_LEFT_GAME:
                    message = LocalizationManager.LangDictionary["FirstPlayerLeft"];
                    break;
                case HighLowEndGameReason.SECOND_PLAYER_LEFT_GAME:
                    message = LocalizationManager.LangDictionary["SecondPlayerLeft"];
                    break;
                default:
                    break;
            }

            // Writes into the first Text under gameOverPopup, which is still hidden here, so the
            // message label must come first in its hierarchy.
            gameOverPopup.GetComponentInChildren<Text>(true).text = message;
        }

        /// <summary>
        /// True animates the first player's money and false the second's; the flags are passed on
        /// as they are.
        /// </summary>
        public void AnimateMoney(bool first, float value, bool auto = false, bool withSound = false)
        {
            if (first)
                firstPlayerMoneyAnimation.Animate(value, auto, withSound);
            else
                secondPlayerMoneyAnimation.Animate(value, auto, withSound);
        }

        public void StopMoneyAnimation()
        {
            firstPlayerMoneyAnimation.Stop();
            secondPlayerMoneyAnimation.Stop();
        }

        public void ShowConnectionLostPopup()
        {
            localPlayerDisconnectedPopup.Show();
        }

        public void HideConnectionLostPopup()
        {
            localPlayerDisconnectedPopup.Hide();
        }
    }
}
