/*
 * Shows the end-of-game summary for both players and, outside tournaments, a five-second window
 * for the revenge button. FillInfo sets which buttons are visible, starts the timer and fill
 * animation, fills both GameoverPopupUserInfo panels and opens the popup. The panels set
 * firstTransitionDone or secondTransitionDone when their balance-delta animation ends. Once both
 * flags are true, Update calls tournamentLastReminder with ts_start and tournamentName.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace HighLowGame
{
    public class GameOverPopup : Popup
    {
        public GameoverPopupUserInfo firstPlayerInfo;
        public GameoverPopupUserInfo secondPlayerInfo;
        public Text moves;
        public Text gameOverErrorText;

        public Button revengeButton;
        public Button exitButton;

        public long ts_start;
        public string tournamentName;
        public Action<long, string> tournamentLastReminder;

        public bool firstTransitionDone;
        public bool secondTransitionDone;

        public Revengefillamount fillamount;
        public TextTimer timer;

        public void FillInfo(int movesCount, int maxMovesCount,
            bool firstPlayerWin, string firstPlayerNickname, string firstPlayerAvatar, string firstPlayerReason, float firstPlayerBalance, float firstPlayerBalanceDelta,
            string secondPlayerNickname, string secondPlayerAvatar, string secondPlayerReason, float secondPlayerBalance, float secondPlayerBalanceDelta,
            bool localPlayerIsFirst, bool playInTournament, bool opponentInTournament)
        {
            // In a tournament neither button is shown. If only the opponent is in one, revenge is
            // hidden and exit is moved to horizontal centre, keeping its vertical offset.
            if (playInTournament)
            {
                revengeButton.gameObject.SetActive(false);
                exitButton.gameObject.SetActive(false);
            }
            else if (opponentInTournament)
            {
                revengeButton.gameObject.SetActive(false);
                var rectTransform = exitButton.GetComponent<RectTransform>();
                rectTransform.anchoredPosition = new Vector2(0, rectTransform.anchoredPosition.y);
            }

            // For five seconds revenge can be pressed and exit cannot, then the timer callback
            // swaps the two. The fill animation runs over the same five seconds.
            if (!playInTournament)
            {
                revengeButton.interactable = true;
                exitButton.interactable = false;
                timer.StartTimer(5f, Time.time, () => { revengeButton.interactable = false; exitButton.interactable = true; });
                fillamount.StartTimer(5f);
            }

            moves.text = LocalizationManager.LangDictionary["MoveB"] + "\n" + movesCount + "/" + maxMovesCount;
            firstPlayerInfo.FillInfo(firstPlayerNickname, firstPlayerAvatar, firstPlayerReason, firstPlayerBalance, firstPlayerBalanceDelta, firstPlayerWin, localPlayerIsFirst);
            // The second panel gets the inverse win flag, so exactly one of the two panels shows
            // the win look.
            secondPlayerInfo.FillInfo(secondPlayerNickname, secondPlayerAvatar, secondPlayerReason, secondPlayerBalance, secondPlayerBalanceDelta, !firstPlayerWin, localPlayerIsFirst);
            Show();
        }

        private void Update()
        {
            // Clearing firstTransitionDone after the call keeps the reminder from firing again on
            // every later frame.
            if (firstTransitionDone && secondTransitionDone && tournamentLastReminder != null)
            {
                tournamentLastReminder(ts_start, tournamentName);
                firstTransitionDone = false;
            }
        }
    }
}
