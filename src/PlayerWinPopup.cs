/*
 * Shows the end-of-match result: names, avatars, stakes and winner, loss and reason markers, then
 * animates both stakes flowing to the winner while a charity cut counts up. Either ShowPopup
 * overload fills the view, changes the local player's balance in UserDataManager, sets up the
 * buttons for a player or a spectator, and schedules StartAnimation one second later. Update then
 * interpolates over animationTime, using the rates, rake and winner flag that ShowPopup stored.
 * When the count ends it sets animationDone and calls tournamentLastReminder with ts_start and
 * tournamentName. Exit loads the menu scene, and rematch asks BackgammonGameController for a
 * revenge.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PlayerWinPopup : MonoBehaviour
{
    [SerializeField]
    Text firstPlayerName;
    [SerializeField]
    Text secondPlayerName;
    [SerializeField]
    Text firstPlayerIdText;
    [SerializeField]
    Text secondPlayerIdText;
    [SerializeField]
    Image firstPlayerAvatarImage;
    [SerializeField]
    Image secondPlayerAvatarImage;
    [SerializeField]
    Text firstPlayerMoney;
    [SerializeField]
    Text secondPlayerMoney;
    [SerializeField]
    Text rakeText;
    [SerializeField]
    Text scoreText;
    [SerializeField]
    GameObject scoreTextObj;
    [SerializeField]
    GameObject firstPlayerWinText;
    [SerializeField]
    GameObject firstPlayerWinTextFrame;
    [SerializeField]
    GameObject firstPlayerCrown;
    [SerializeField]
    GameObject secondPlayerWinText;
    [SerializeField]
    GameObject secondPlayerWinTextFrame;
    [SerializeField]
    GameObject secondPlayerCrown;
    [SerializeField]
    GameObject firstPlayerGaveUpText;
    [SerializeField]
    GameObject secondPlayerGaveUpText;
    [SerializeField]
    GameObject firstPlayerDisconnected;
    [SerializeField]
    GameObject secondPlayerDisconnected;
    [SerializeField]
    GameObject firstPlayerTimeOut;
    [SerializeField]
    GameObject secondPlayerTimeOut;
    [SerializeField]
    Button exitButton;
    [SerializeField]
    Button revengeButton;
    [SerializeField]
    TextTimer revengeButtonTimer;
    /// <summary>
    /// Length of the money count-up in seconds; Update divides the elapsed time by it, so zero
    /// makes the fraction infinite once any time has passed and the count ends on the first frame.
    /// </summary>
    [SerializeField]
    float animationTime;
    [SerializeField]
    GameObject marsText;
    [SerializeField]
    GameObject koksText;
    [SerializeField]
    GameObject confetti;
    [SerializeField]
    GameObject losePlayerFirst;
    [SerializeField]
    GameObject[] losePlayerFirstStatuses;
    [SerializeField]
    GameObject losePlayerSecond;
    [SerializeField]
    GameObject[] losePlayerSecondStatuses;
    [SerializeField]
    GameObject leftWinBg;
    [SerializeField]
    GameObject leftLoseBg;
    [SerializeField]
    GameObject leftWinBgScores;
    [SerializeField]
    GameObject leftLoseBgScores;
    [SerializeField]
    GameObject rightWinBg;
    [SerializeField]
    GameObject rightLoseBg;
    [SerializeField]
    GameObject rightWinBgScores;
    [SerializeField]
    GameObject rightLoseBgScorex;
    [SerializeField]
    Revengefillamount revengeFillamount;
    /// <summary>
    /// Share of the combined stakes withheld as charity; each ShowPopup overwrites it, with zero
    /// for non-diamond games.
    /// </summary>
    float rake = 0.05f;
    /// <summary>
    /// Kept so that Update knows which side's figure grows to the prize and which falls to zero.
    /// </summary>
    bool firstPlayerWin;
    /// <summary>
    /// Seconds since the count-up started; ShowPopup resets it so a reused popup starts again from
    /// the stakes.
    /// </summary>
    float timer = 0;
    /// <summary>
    /// Writes only when the text differs, so Update, which runs every frame, does not reassign an
    /// identical string.
    /// </summary>
    string FirstPlayerMoney
    {
        set
        {
            if (value != firstPlayerMoney.text)
            {
                firstPlayerMoney.text = value;
            }
        }
    }
    string SecondPlayerMoney
    {
        set
        {
            if (value != secondPlayerMoney.text)
            {
                secondPlayerMoney.text = value;
            }
        }
    }
    /// <summary>
    /// Unlike the money setters this always writes, and it prefixes the localized "Charity" entry
    /// to the figure.
    /// </summary>
    string RakeMoney
    {
        set
        {

            rakeText.text = LocalizationManager.LangDictionary["Charity"] + ": " + value;
        }
    }

    /// <summary>
    /// Stakes of each side as shown before the animation; Update uses them as the start values and
    /// to rebuild the prize.
    /// </summary>
    int firstPlayerRate;
    int secondPlayerRate;

    /// <summary>
    /// True only from StartAnimation until the count finishes; Update does nothing at other times.
    /// </summary>
    public bool animated = false;

    /// <summary>
    /// Called once, when the count-up finishes, and only if a handler is set.
    /// </summary>
    public Action<long, string> tournamentLastReminder;

    public string tournamentName = "";

    public long ts_start;

    void Start()
    {
        exitButton.onClick.AddListener(ExitButtonAction);
        revengeButton.onClick.AddListener(RevengeButtonAction);
    }

    void OnEnable()
    {
        // If no GamePopupController is found, the call is skipped.
        FindObjectOfType<GamePopupController>()?.SetActivePlayerDisconnectedTimer(false);
        // Moves the popup to the first sibling position, so its sibling UI elements draw over it.
        transform.SetSiblingIndex(0);
        // Clears the charity figure from any earlier showing before the new values arrive.
        RakeMoney = "0";
    }

    /// <summary>
    /// In this overload the loser's stake is derived as rate times lossFactor, and the rake for
    /// diamonds is fixed at 5%.
    /// </summary>
    public void ShowPopup(bool firstPlayerWin, int lossFactor, string firstPlayerName, string secondPlayerName, int rate, int gameCurrency, bool localPlayerIsFirst, bool localPlayerInGame, bool gaveUp)
    {
        this.firstPlayerWin = firstPlayerWin;

        UIController uiController = GetComponentInParent<UIController>();

        // Both avatars are swapped when the local player is first or only watching, and kept in
        // order when the local player is second.
        firstPlayerAvatarImage.sprite = (localPlayerIsFirst || !localPlayerInGame) ? uiController.Player2AvatarSprite : uiController.Player1AvatarSprite;
        secondPlayerAvatarImage.sprite = (localPlayerIsFirst || !localPlayerInGame) ? uiController.Player1AvatarSprite : uiController.Player2AvatarSprite;

        if (localPlayerInGame)
        {
            // The local player won if the first player won and the local player is first, or the
            // second player won and the local player is second.
            if ((firstPlayerWin && localPlayerIsFirst) || (!firstPlayerWin && !localPlayerIsFirst))
            {
                FindObjectOfType<SoundSheduler>().PlayOneShotSound("soundConfetti");
                ShowConfetti();
            }
            else
            {
                FindObjectOfType<SoundSheduler>().PlayOneShotSound("lose");
            }
        }

        this.firstPlayerName.text = firstPlayerName;
        this.secondPlayerName.text = secondPlayerName;

        if (gameCurrency == GameCurrencyCode.DIAMONDS)
        {
            rake = 0.05f;
            rakeText.gameObject.SetActive(true);
        }
        else
        {
            rake = 0;
            rakeText.gameObject.SetActive(false);
        }
        // The winner risks rate and the loser rate times lossFactor; for example rate 100 with
        // lossFactor 2 and the first player winning gives 100 and 200.
        firstPlayerRate = firstPlayerWin ? rate : rate * lossFactor;
        secondPlayerRate = !firstPlayerWin ? rate : rate * lossFactor;

        // With 100 and 200 at a rake of 0.05, the rake is 15 and the prize is 285.
        float rakeMoney = (firstPlayerRate + secondPlayerRate) * rake;
        float winningPrize = firstPlayerRate + secondPlayerRate - rakeMoney;

        if (localPlayerInGame)
        {
            bool localPlayerWin = ((firstPlayerWin && localPlayerIsFirst) || (!firstPlayerWin && !localPlayerIsFirst));
            if (gameCurrency == GameCurrencyCode.DIAMONDS)
            {
                if (localPlayerWin)
                {
                    // A winner gains the prize minus their own stake (285 − 100 = 185 in the
                    // example), and a loser loses only their own stake.
                    UserDataManager.Instance.participantMoney += localPlayerIsFirst ? (winningPrize - firstPlayerRate) : (winningPrize - secondPlayerRate);
                }
                else
                {
                    UserDataManager.Instance.participantMoney -= localPlayerIsFirst ? firstPlayerRate : secondPlayerRate;
                }
            }
            else
            {
                if (localPlayerWin)
                {
                    UserDataManager.Instance.gold += localPlayerIsFirst ? (winningPrize - firstPlayerRate) : (winningPrize - secondPlayerRate);
                }
                else
                {
                    UserDataManager.Instance.gold -= localPlayerIsFirst ? firstPlayerRate : secondPlayerRate;
                }
            }
        }
        else
        {
            // Spectators get no balance change and a centred exit button with no rematch.
            SetupSpectatorButtons();
        }

        // Shows the raw stakes first; Update later replaces them with the animated values.
        firstPlayerMoney.text = firstPlayerRate.ToString();
        secondPlayerMoney.text = secondPlayerRate.ToString();

        firstPlayerWinText.SetActive(firstPlayerWin);
        // The frame and crown are optional in the layout, so each is touched only when assigned.
        if (firstPlayerWinTextFrame != null)
        {
            firstPlayerWinTextFrame.SetActive(firstPlayerWin);
        }
        if (firstPlayerCrown != null)
        {
            firstPlayerCrown.SetActive(firstPlayerWin);
        }
        secondPlayerWinText.SetActive(!firstPlayerWin);
        if (secondPlayerWinTextFrame != null)
        {
            secondPlayerWinTextFrame.SetActive(!firstPlayerWin);
        }
        if (secondPlayerCrown != null)
        {
            secondPlayerCrown.SetActive(!firstPlayerWin);
        }

        // The gave-up marker goes on the loser's side only.
        firstPlayerGaveUpText.SetActive(gaveUp && !firstPlayerWin);

        secondPlayerGaveUpText.SetActive(gaveUp && firstPlayerWin);

        gameObject.SetActive(true);
        timer = 0;
        animated = false;

        // Loss factors 2 and 3 each show their own marker; factor 1 shows neither.
        marsText.SetActive(lossFactor == 2);
        koksText.SetActive(lossFactor == 3);

        // Delays the count-up by one second so the result is visible before the figures move.
        Invoke(nameof(StartAnimation), 1);
    }

    /// <summary>
    /// Takes the loser's stake directly as loss and the rake from commission, and adds player IDs,
    /// score data, disconnect or timeout reasons and tournament flags.
    /// </summary>
    public void ShowPopup(bool firstPlayerWin, bool localPlayerIsFirst, int rate, int winning, int loss, int lossFactor, int gameCurrency, bool localPlayerInGame, bool gaveUp, bool disconnected, bool timeOut, string firstPlayerName, string secondPlayerName, long firstPlayerId, long secondPlayerId, MatchData matchData, float commission, bool playInTournament, bool opponentInTournament)
    {
        // Turns the rematch button back on, since DisableRevengeButton may have switched it off
        // during an earlier showing.
        revengeButton.interactable = true;

        this.firstPlayerWin = firstPlayerWin;

        // Tournament games hide both buttons; for an in-game player SetupButtons sets them again
        // later in this method, from the same flags.
        exitButton.gameObject.SetActive(!playInTournament);

        revengeButton.gameObject.SetActive(!playInTournament);

        UIController uiController = GetComponentInParent<UIController>();

        firstPlayerAvatarImage.sprite = (localPlayerIsFirst || !localPlayerInGame) ? uiController.Player2AvatarSprite : uiController.Player1AvatarSprite;
        secondPlayerAvatarImage.sprite = (localPlayerIsFirst || !localPlayerInGame) ? uiController.Player1AvatarSprite : uiController.Player2AvatarSprite;

        if (localPlayerInGame)
        {
            if ((firstPlayerWin && localPlayerIsFirst) || (!firstPlayerWin && !localPlayerIsFirst))
            {
                FindObjectOfType<SoundSheduler>().PlayOneShotSound("soundConfetti");
                ShowConfetti();
            }
            else
            {
                FindObjectOfType<SoundSheduler>().PlayOneShotSound("lose");
            }
        }

        firstPlayerGaveUpText.SetActive(gaveUp && !firstPlayerWin);

        secondPlayerGaveUpText.SetActive(gaveUp && firstPlayerWin);

        this.firstPlayerName.text = firstPlayerName;
        this.secondPlayerName.text = secondPlayerName;

        // ID labels are optional in the layout and are filled only when assigned.
        if (this.firstPlayerIdText != null)
        {
            this.firstPlayerIdText.text = "ID : " + firstPlayerId;
        }

        if (this.secondPlayerIdText != null)
        {
            this.secondPlayerIdText.text = "ID : " + secondPlayerId;
        }

        if (gameCurrency == GameCurrencyCode.DIAMONDS)
        {
            // выводим информацию о $
            rake = commission;
            rakeText.gameObject.SetActive(true);
        }
        else
        {
            rake = 0;
            rakeText.gameObject.SetActive(false);
        }
        // The winner's side shows rate and the loser's side shows loss, with no multiplication
        // here.
        firstPlayerRate = firstPlayerWin ? rate : loss;
        secondPlayerRate = !firstPlayerWin ? rate : loss;

        float rakeMoney = (firstPlayerRate + secondPlayerRate) * rake;
        float winningPrize = firstPlayerRate + secondPlayerRate - rakeMoney;

        if (localPlayerInGame)
        {
            bool localPlayerWin = ((firstPlayerWin && localPlayerIsFirst) || (!firstPlayerWin && !localPlayerIsFirst));
            if (gameCurrency == GameCurrencyCode.DIAMONDS)
            {
                if (localPlayerWin)
                {
                    UserDataManager.Instance.participantMoney += localPlayerIsFirst ? (winningPrize - firstPlayerRate) : (winningPrize - secondPlayerRate);
                }
                else
                {
                    UserDataManager.Instance.participantMoney -= localPlayerIsFirst ? firstPlayerRate : secondPlayerRate;
                }
            }
            else
            {
                if (localPlayerWin)
                {
                    UserDataManager.Instance.gold += localPlayerIsFirst ? (winningPrize - firstPlayerRate) : (winningPrize - secondPlayerRate);
                }
                else
                {
                    UserDataManager.Instance.gold -= localPlayerIsFirst ? firstPlayerRate : secondPlayerRate;
                }
            }
            // Button setup for a player comes after the balance change and only in this overload.
            SetupButtons(playInTournament, opponentInTournament);
        }
        else
        {
            SetupSpectatorButtons();
        }

        firstPlayerMoney.text = firstPlayerRate.ToString();
        secondPlayerMoney.text = secondPlayerRate.ToString();

        // An assigned rightLoseBgScorex marks the layout with win and lose panels; the other
        // layout skips all panel handling.
        if (rightLoseBgScorex != null)
        {
            // Starts from the plain layout with all score panels hidden; the points-match branch
            // further down turns them back on.
            rightLoseBgScorex.SetActive(false);
            rightWinBgScores.SetActive(false);
            leftLoseBgScores.SetActive(false);
            leftWinBgScores.SetActive(false);
            scoreTextObj.SetActive(false);

            // Left belongs to the first player and right to the second, so each side shows the win
            // or lose panel by its own result.
            leftLoseBg.SetActive(!firstPlayerWin);
            leftWinBg.SetActive(firstPlayerWin);

            // The loser figure appears only in matches without a points target (maxPoints 0), and
            // only on the losing side.
            losePlayerFirst.SetActive(matchData.maxPoints == 0 && !firstPlayerWin);
            // The status with index lossFactor − 1 is activated; for example lossFactor 2
            // activates index 1 and hides the rest.
            for (int i = 0; i < losePlayerFirstStatuses.Length; i++)
            {
                losePlayerFirstStatuses[i].SetActive(i + 1 == lossFactor);
            }

            if (firstPlayerWinTextFrame != null)
            {
                firstPlayerWinTextFrame.SetActive(firstPlayerWin);
            }
            if (firstPlayerCrown != null)
            {
                firstPlayerCrown.SetActive(firstPlayerWin);
            }

            rightLoseBg.SetActive(firstPlayerWin);
            rightWinBg.SetActive(!firstPlayerWin);

            losePlayerSecond.SetActive(matchData.maxPoints == 0 && firstPlayerWin);
            for (int i = 0; i < losePlayerSecondStatuses.Length; i++)
            {
                losePlayerSecondStatuses[i].SetActive(i + 1 == lossFactor);
            }

            if (secondPlayerWinTextFrame != null)
            {
                secondPlayerWinTextFrame.SetActive(!firstPlayerWin);
            }
            if (secondPlayerCrown != null)
            {
                secondPlayerCrown.SetActive(!firstPlayerWin);
            }
        }

        firstPlayerWinText.SetActive(firstPlayerWin);
        secondPlayerWinText.SetActive(!firstPlayerWin);

        firstPlayerGaveUpText.SetActive(gaveUp && !firstPlayerWin);
        secondPlayerGaveUpText.SetActive(gaveUp && firstPlayerWin);

        // Disconnect and timeout markers, like gave-up, appear only beside the loser.
        firstPlayerDisconnected.SetActive(disconnected && !firstPlayerWin);
        secondPlayerDisconnected.SetActive(disconnected && firstPlayerWin);

        firstPlayerTimeOut.SetActive(timeOut && !firstPlayerWin);
        secondPlayerTimeOut.SetActive(timeOut && firstPlayerWin);

        gameObject.SetActive(true);
        timer = 0;
        animated = false;

        // Mars and koks markers are limited to matches without a points target.
        marsText.SetActive(lossFactor == 2 && matchData.maxPoints == 0);
        koksText.SetActive(lossFactor == 3 && matchData.maxPoints == 0);

        // A non-zero maxPoints means a points match: the plain panels make way for score panels
        // and the score is shown.
        if (matchData.maxPoints != 0)
        {
            if (rightLoseBgScorex != null)
            {
                leftLoseBg.SetActive(false);
                leftWinBg.SetActive(false);
                rightLoseBg.SetActive(false);
                rightWinBg.SetActive(false);

                leftWinBgScores.SetActive(firstPlayerWin);
                leftLoseBgScores.SetActive(!firstPlayerWin);

                rightLoseBgScorex.SetActive(firstPlayerWin);
                rightWinBgScores.SetActive(!firstPlayerWin);

                // Moves both money labels to sit under the score panels, 150 units left and right
                // of centre.
                firstPlayerMoney.rectTransform.localPosition = new Vector3(-150, -70, firstPlayerMoney.rectTransform.localPosition.z);
                secondPlayerMoney.rectTransform.localPosition = new Vector3(150, -70, firstPlayerMoney.rectTransform.localPosition.z);

                scoreTextObj.SetActive(true);
            }

            // The score reads first player's points, then second's, for example "5:3".
            scoreText.text = matchData.firstPlayerPoints + ":" + matchData.secondPlayerPoints;

            scoreText.gameObject.SetActive(true);
        }

        Invoke(nameof(StartAnimation), 1);
    }

    /// <summary>
    /// Called through Invoke one second after ShowPopup; it starts the count in Update and plays
    /// the money sound, which Update stops when the count ends.
    /// </summary>
    void StartAnimation()
    {
        animated = true;
        FindObjectOfType<SoundSheduler>().PlayOneShotSound("money");
    }

    /// <summary>
    /// Exit stays locked and rematch stays offered for 5 seconds. When the timer ends, exit unlocks
    /// and the rematch button is disabled and relabelled. The fill timer, if present, also unlocks
    /// exit at the same point. A tournament player gets neither button, and no rematch is offered
    /// to a tournament opponent.
    /// </summary>
    void SetupButtons(bool playerInTournament, bool opponentInTournament)
    {
        revengeButton.gameObject.SetActive(!playerInTournament && !opponentInTournament);
        exitButton.gameObject.SetActive(!playerInTournament);
        exitButton.interactable = false;
        revengeButtonTimer.StartTimer(5, Time.time, () =>
        {
            EnableExitButton();
            DisableRevengeButton();
        });
        if (revengeFillamount != null)
        {
            revengeFillamount.StartTimer(5, EnableExitButton);
        }
    }

    /// <summary>
    /// Zeroing the anchored x centres the exit button horizontally and keeps its height; exit is
    /// usable at once because there is no rematch wait.
    /// </summary>
    void SetupSpectatorButtons()
    {
        revengeButton.gameObject.SetActive(false);
        RectTransform rt = exitButton.GetComponent<RectTransform>();
        rt.anchoredPosition = new Vector2(0f, rt.anchoredPosition.y);
        exitButton.interactable = true;
    }

    /// <summary>
    /// Called by either timer's callback, so the first timer to finish unlocks exit.
    /// </summary>
    public void EnableExitButton()
    {
        exitButton.interactable = true;
    }

    /// <summary>
    /// Hides the countdown and relabels the disabled button with the localized "Revenge" text.
    /// </summary>
    public void DisableRevengeButton()
    {
        revengeButtonTimer.gameObject.SetActive(false);
        revengeButton.interactable = false;
        revengeButton.GetComponentInChildren<Text>().text = LocalizationManager.LangDictionary["Revenge"];
    }

    public void ExitButtonAction()
    {
        SceneManager.LoadScene("menu");
    }

    void RevengeButtonAction()
    {
        FindObjectOfType<BackgammonGameController>().RevengeRequest();
    }

    /// <summary>
    /// Unlocks exit before the timers end when the opponent turns down the rematch.
    /// </summary>
    public void OnRevengeDecline()
    {
        exitButton.interactable = true;
    }

    void Update()
    {
        if (!animated)
        {
            return;
        }

        timer += Time.deltaTime;
        float fraction = timer / animationTime;

        // Rebuilt every frame from the stored rates and rake, so it matches what ShowPopup
        // charged.
        float rakeMoney = (firstPlayerRate + secondPlayerRate) * rake;
        float winningPrize = firstPlayerRate + secondPlayerRate - rakeMoney;
        // At the end each figure is snapped to its final value: the prize for the winner, zero for
        // the loser, and the full rake.
        if (fraction >= 1)
        {
            float firstPlayerMoneyFinal = firstPlayerWin ? winningPrize : 0;
            float secondPlayerMoneyFinal = !firstPlayerWin ? winningPrize : 0;
            // Only the rake uses two decimals; the players' final figures use default formatting,
            // for example "285" and "0".
            string rakeTextFinal = rakeMoney.ToString("n2");
            FirstPlayerMoney = firstPlayerMoneyFinal.ToString();
            SecondPlayerMoney = secondPlayerMoneyFinal.ToString();
            RakeMoney = rakeTextFinal;
            animated = false;
            // Raised once the count finishes; callers can poll it.
            animationDone = true;
            FindObjectOfType<SoundSheduler>().StopSound("money");
            if (tournamentLastReminder != null)
            {
                tournamentLastReminder(ts_start, tournamentName);
            }
        }
        else
        {
            // In the example with stakes 100 and 200 and a prize of 285, halfway through the first
            // player shows 192.50, the second 100.00 and the rake 7.50.
            string firstPlayerMoney = Mathf.Lerp(firstPlayerRate, firstPlayerWin ? winningPrize : 0, fraction).ToString("n2");
            string secondPlayerMoney = Mathf.Lerp(secondPlayerRate, !firstPlayerWin ? winningPrize : 0, fraction).ToString("n2");
            string rakeText = Mathf.Lerp(0, rakeMoney, fraction).ToString("n2");
            FirstPlayerMoney = firstPlayerMoney;
            SecondPlayerMoney = secondPlayerMoney;
            RakeMoney = rakeText;
        }
    }

    void ShowConfetti()
    {
        confetti.SetActive(true);
    }

    /// <summary>
    /// Stops the money sound if a scheduler still exists and hides the confetti, so hiding
    /// mid-count leaves no sound or confetti running.
    /// </summary>
    void OnDisable()
    {
        SoundSheduler soundSheduler = FindObjectOfType<SoundSheduler>();
        if (soundSheduler != null)
        {
            soundSheduler.StopSound("money");
        }

        confetti.SetActive(false);
    }

    public bool animationDone = false;
}
