/*
 * Fills a backgammon board's info panel through IBoardInfo: game id, rate, pip counts, currency
 * icons, match label, and each player's name, avatar, balance or points, and checker colour.
 * UpdatePlayerInfo also writes balances into the UIController, so it holds the same amounts the
 * panel shows. On enable it hides the legacy game id object, which OldBoardInfo shows instead.
 */
using System.Collections.Generic;
using ShortBackgammon;
using UnityEngine;
using UnityEngine.UI;

public class NewBoardInfo : MonoBehaviour, IBoardInfo
{
    [SerializeField]
    private UIController uiController;
    [SerializeField]
    private Text gameIdText;
    [SerializeField]
    private Text rateText;
    [SerializeField]
    private GameObject doublingToggle;
    [SerializeField]
    private Text player1NameText;
    [SerializeField]
    private Text player2NameText;
    [SerializeField]
    private Text player1AmountText;
    [SerializeField]
    private Text player2AmountText;
    [SerializeField]
    private Text topPlayerPipsText;
    [SerializeField]
    private Text bottomPlayerPipsText;
    [SerializeField]
    private AvatarLoader player1Avatar;
    [SerializeField]
    private AvatarLoader player2Avatar;
    [SerializeField]
    private Sprite diamondSprite;
    [SerializeField]
    private Sprite goldSprite;
    [SerializeField]
    private List<Image> currencyImages;
    [SerializeField]
    private Image player1CurrencyImage;
    [SerializeField]
    private Image player2CurrencyImage;
    [SerializeField]
    private GameObject topPointObjectText;
    [SerializeField]
    private GameObject bottomPointObjectText;
    [SerializeField]
    private Text matchText;
    [SerializeField]
    private GameObject matchObject;

    [SerializeField]
    private Image bottomPlayerChip;
    [SerializeField]
    private Image topPLayerChip;

    [SerializeField]
    private Sprite whiteChip;
    [SerializeField]
    private Sprite blackChip;

    [SerializeField]
    private GameObject gameIdObjLegacy;



    public void SetupGameId(string gameId)
    {
        // Builds the localized GameID label followed by a colon and the id, e.g. "<label>: 1234".
        this.gameIdText.text = LocalizationManager.LangDictionary["GameID"] + ": " + gameId;
    }
    public void SetRate(string rate)
    {
        this.rateText.text = rate;
    }
    public void SetPlayerPips(int firstPlayerPips, int secondPlayerPips, bool localPlayerIsSecond, bool localPlayerInitiator, bool localPlayerInGame)
    {
        // The initiator, or anyone not in the game, sees the second player's pips on top. Other
        // local gamers see the two swapped. Example: with first 120 and second 95, the initiator
        // sees 95 on top, while a non-initiating gamer sees 120 on top.
        if (localPlayerInitiator || !localPlayerInGame)
        {
            this.topPlayerPipsText.text = secondPlayerPips.ToString();
            this.bottomPlayerPipsText.text = firstPlayerPips.ToString();
        }
        else
        {
            this.bottomPlayerPipsText.text = secondPlayerPips.ToString();
            this.topPlayerPipsText.text = firstPlayerPips.ToString();
        }
    }
    private void OnEnable()
    {
        gameIdObjLegacy.SetActive(false);
    }

    public void SetupCurrencyImages(int currency, bool match = false, bool longgammon = false)
    {
        // Tournament games use the diamond sprite. The per-player currency images show only when
        // the game is neither a match nor a tournament, and the point objects show in the other
        // cases. Example: a non-match gold game shows gold sprites and both currency images, and
        // hides the point objects.
        bool tournament = (currency == GameCurrencyCode.TOURNAMENT);

        foreach (Image currencyImage in currencyImages)
        {
            currencyImage.sprite = tournament || currency == GameCurrencyCode.DIAMONDS ? diamondSprite : goldSprite;
        }
        player1CurrencyImage.gameObject.SetActive(!match && !tournament);
        player2CurrencyImage.gameObject.SetActive(!match && !tournament);

        topPointObjectText.SetActive(match || tournament);
        bottomPointObjectText.SetActive(match || tournament);

        // A match starts both amounts at "0". The label combines the long or short backgammon
        // match points with " point Match", e.g. "5 point Match" when the getter returns 5.
        if (match)
        {
            this.player1AmountText.text = "0";
            this.player2AmountText.text = "0";
            matchText.text = (longgammon ? GameUtil.GetLBMatchPoints() : GameUtil.GetSBMatchPoints()) + " point " + "Match";
            matchObject.SetActive(true);
        }
    }

    public void UpdatePlayerInfo(Participant participant, bool firstPlayer, MatchData matchData, int maxRateFactor, BackgammonGame game)
    {
        // isRandomPlayer stays true unless the local user id appears among the first gamers.Count
        // entries of participants. The doubling toggle shows only when the user is found and
        // maxRateFactor exceeds 1.
        bool isRandomPlayer = true;
        List<Participant> gamers = game.GetGamers();
        for (int i = 0; i < gamers.Count; i++)
        {
            if (game.participants[i].user_id == UserDataManager.Instance.id)
            {
                isRandomPlayer = false;
                break;
            }
        }

        // A local initiator sees black on top and white at the bottom. A non-initiating gamer sees
        // the reverse. A spectator gets the initiator's view.
        if (game.GetLocalParticipant().gamer)
        {
            if (game.GetLocalParticipant().initiator)
            {
                topPLayerChip.sprite = blackChip;
                bottomPlayerChip.sprite = whiteChip;
            }
            else
            {
                topPLayerChip.sprite = whiteChip;
                bottomPlayerChip.sprite = blackChip;
            }
        }
        else
        {
            topPLayerChip.sprite = blackChip;
            bottomPlayerChip.sprite = whiteChip;
        }


        this.doublingToggle.SetActive(!isRandomPlayer && maxRateFactor > 1);
        if (firstPlayer)
        {
            this.player1NameText.text = participant.nickname;
            this.player1Avatar.LoadAvatar(participant.avatar);
            // When matchData.maxPoints is 0, the balance is pushed to the UIController and shown
            // as a whole number via Convert.ToInt32. Otherwise the participant's winPoints are
            // shown in the amount text.
            if (matchData.maxPoints == 0)
            {
                this.uiController.Player1Amount = participant.balance;
                this.player1AmountText.text = System.Convert.ToInt32(participant.balance).ToString();
            }
            else
            {
                player1AmountText.text = participant.winPoints.ToString();
            }
        }
        else
        {
            this.player2NameText.text = participant.nickname;
            this.player2Avatar.LoadAvatar(participant.avatar);
            if (matchData.maxPoints == 0)
            {
                this.uiController.Player2Amount = participant.balance;
                this.player2AmountText.text = System.Convert.ToInt32(participant.balance).ToString();
            }
            else
            {
                player2AmountText.text = participant.winPoints.ToString();
            }
        }
    }
}
