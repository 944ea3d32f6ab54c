/*
 * One lobby row for a dice high/low game, filled by Setup from a Game and an enter callback. Most
 * fields are optional, because row prefab variants carry different parts; missing ones are
 * skipped. It shows both players, the bank and the currency. During a roll or result, it shows
 * each side's dice sum, the mover's high/low arrow and stake or outcome. Tapping a row's own
 * Button passes the game to the enter callback.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HighLowGame
{
    public class RalvevexGamesListItem : MonoBehaviour
    {
        [SerializeField]
        AvatarLoader avatarLoader;
        [SerializeField]
        Text initiatorName;
        [SerializeField]
        Text initiatorID;
        [SerializeField]
        Text clubIdText;
        [SerializeField]
        Text initiatorBankText;

        [SerializeField]
        AvatarLoader opponentAvatarLoader;
        [SerializeField]
        Text opponentName;
        [SerializeField]
        Text opponentID;
        [SerializeField]
        Text opponentClubIdText;
        [SerializeField]
        Text opponentBankText;

        [SerializeField]
        Text bankText;
        /// <summary>
        /// Number of moves in the game.
        /// </summary>
        [SerializeField]
        Text movesCountText; // Кол-во ходов в игре.
        [SerializeField]
        Text moveText;

        [SerializeField]
        GameObject diamondImage;
        [SerializeField]
        GameObject goldImage;

        [SerializeField]
        Text firstPlayerRate;
        [SerializeField]
        Text secondPlayerRate;

        [SerializeField]
        Text firstPlayerDicesCount;
        [SerializeField]
        Text secondPlayerDicesCount;

        [SerializeField]
        GameObject movingItemsFirstPlayer;
        [SerializeField]
        GameObject movingItemsSecondPlayer;

        [SerializeField]
        GameObject arrowUpFirstPlayer;
        [SerializeField]
        GameObject arrowDownFirstPlayer;

        [SerializeField]
        GameObject arrowUpSecondPlayer;
        [SerializeField]
        GameObject arrowDownSecondPlayer;

        Game gameData;
        /// <summary>
        /// Set at the end of Setup; a tap before Setup would invoke a null delegate.
        /// </summary>
        System.Action<Game> enterAction;

        void Start()
        {
            // A row with no Button on its own object never joins; RalvevexGamesList only sets the
            // interactable flag of a child Button.
            Button btn = GetComponent<Button>();
            if (btn != null)
                btn.onClick.AddListener(JoinGame);
        }

        /// <summary>
        /// Sums the decimal digits of the stored roll, e.g. 35 gives 3 + 5 = 8 and 0 gives 0. A
        /// negative value would hand "-" to Convert.ToInt32, which throws.
        /// </summary>
        int CalculateDices(int dices) {
            string rollStr = dices.ToString();
            var sum = 0;
            for (var i = 0; i < rollStr.Length; i++) {
                sum += System.Convert.ToInt32(rollStr[i].ToString());
            }
            return sum;
        }

        public void Setup(Game game, System.Action<Game> enterAction)
        {
            gameData = game;
            // The initiator is required; its avatar is loaded with no null check.
            Participant initiator = game.GetInitiatorParticipant();
            avatarLoader.LoadAvatar(initiator.avatar);

            if (clubIdText != null)
                clubIdText.text = LocalizationManager.LangDictionary["Clubs.ClubID"] + "" + initiator.club_id;

            // Roll, arrow and stake parts exist only on prefabs that have the moving-items object.
            if (movingItemsFirstPlayer != null) {
                int firstPlayerRoll;
                int secondPlayerRoll;
                // Which RNG result counts for which side swaps with the mover: when the first
                // player moves, it shows rng_result_2.
                if (game.firstPlayerIsMoving) {
                    firstPlayerRoll = CalculateDices(game.gameRngData.rng_result_2);
                    secondPlayerRoll = CalculateDices(game.gameRngData.rng_result_1);
                } else {
                    firstPlayerRoll = CalculateDices(game.gameRngData.rng_result_1);
                    secondPlayerRoll = CalculateDices(game.gameRngData.rng_result_2);
                }
                // A sum of 0 blanks the label, so a game with no roll yet shows nothing.
                firstPlayerDicesCount.text = firstPlayerRoll > 0
                    ? LocalizationManager.LangDictionary["SumOfDice"] + ": " +
                      firstPlayerRoll
                    : "";
                secondPlayerDicesCount.text = secondPlayerRoll > 0
                    ? LocalizationManager.LangDictionary["SumOfDice"] + ": " +
                      secondPlayerRoll
                    : "";

                // Arrows and stake or outcome appear only while the mover rolls or the result is
                // in; other states leave them as the prefab set them.
                if (game.gameState == GameState.MovingPlayerRoll || game.gameState == GameState.Result) {
                    movingItemsFirstPlayer.SetActive(game.firstPlayerIsMoving);
                    movingItemsSecondPlayer.SetActive(!game.firstPlayerIsMoving);

                    if (game.firstPlayerIsMoving) {
                        arrowUpFirstPlayer.SetActive(game.highSelected);
                        arrowDownFirstPlayer.SetActive(!game.highSelected);
                        if (game.gameState == GameState.Result) {
                            // The mover wins by choosing high and rolling above, or low and
                            // rolling below, by the dice sums shown above; equal sums lose.
                            bool playerWin = game.highSelected && firstPlayerRoll > secondPlayerRoll ||
                                          !game.highSelected && firstPlayerRoll < secondPlayerRoll;
                            firstPlayerRate.text = (playerWin ? LocalizationManager.LangDictionary["Winning"] : LocalizationManager.LangDictionary["LoseL"]) + ": " +
                                                (playerWin ? game.winning : game.playerRate);
                        } else
                            firstPlayerRate.text = LocalizationManager.LangDictionary["LongBachgammon.Rate"] + " " +
                                                game.playerRate + "/" + game.winning;
                    } else {
                        arrowUpSecondPlayer.SetActive(game.highSelected);
                        arrowDownSecondPlayer.SetActive(!game.highSelected);
                        if (game.gameState == GameState.Result) {
                            bool playerWin = game.highSelected && secondPlayerRoll > firstPlayerRoll ||
                                          !game.highSelected && secondPlayerRoll < firstPlayerRoll;
                            secondPlayerRate.text = (playerWin ? LocalizationManager.LangDictionary["Winning"] : LocalizationManager.LangDictionary["LoseL"]) + ": " +
                                                 (playerWin ? game.winning : game.playerRate);
                        } else
                            secondPlayerRate.text = LocalizationManager.LangDictionary["LongBachgammon.Rate"] + " " +
                                                 game.playerRate + "/" + game.winning;
                    }
                }
            }

            // With both bank labels, the initiator shows the game's first-player bank. With only
            // the initiator label, it shows that participant's balance instead.
            if (initiatorBankText != null && opponentBankText != null)
                initiatorBankText.text = LocalizationManager.LangDictionary["Bank"] + ": " + StringExtend.Amount(game.firstPlayerAmount);
            else if(initiatorBankText != null && opponentBankText == null)
                initiatorBankText.text = LocalizationManager.LangDictionary["Balance"] + ": " + StringExtend.Amount(game.GetInitiatorParticipant().balance);


            if (opponentBankText != null)
                opponentBankText.text = LocalizationManager.LangDictionary["Bank"] + ": " + StringExtend.Amount(game.secondPlayerAmount);
            if (initiatorID != null)
                initiatorID.text = LocalizationManager.LangDictionary["TopMenu.ParticipantID"] + "" + initiator.user_id;
            if (initiatorName != null)
                initiatorName.text = initiator.nickname;

            // Currency 1 shows the diamond, 2 the gold, and any other value neither.
            diamondImage.SetActive(game.currency == 1);
            goldImage.SetActive(game.currency == 2);
            bankText.text = game.bank.ToString();

            var opponent = game.GetOpponentParticipant();

            // With no opponent, the opponent labels keep their prefab content.
            if (opponent != null) {
                opponentAvatarLoader.LoadAvatar(opponent.avatar);
                opponentName.text = opponent.nickname;
                if (opponentClubIdText != null)
                    opponentClubIdText.text = LocalizationManager.LangDictionary["Clubs.ClubID"] + "" + opponent.club_id;

                if (opponentID != null)
                    opponentID.text = LocalizationManager.LangDictionary["TopMenu.ParticipantID"] + "" + opponent.user_id;
            }

            if (moveText != null) {
                // Shows the next move number, clamped to 0..numberOfMoves: index 2 of 5 moves
                // shows 3/5, index 4 or 7 shows 5/5, index -2 shows 0/5.
                int currentMove = Mathf.Max(0, Mathf.Min(game.numberOfMoves, game.currentMoveIndex + 1));
                moveText.text = LocalizationManager.LangDictionary["Move"] + ": " + currentMove +
                             "/" + game.numberOfMoves;
            }

            if (movesCountText != null)
                movesCountText.text = LocalizationManager.LangDictionary["Moves"] + ": " + game.numberOfMoves;

            this.enterAction = enterAction;
        }

        void JoinGame()
        {
            // The tournament timer data is cleared only after the callback has been invoked.
            enterAction.Invoke(gameData);
            GameUtil.SetTimerTournamentData("");
        }
    }
}
