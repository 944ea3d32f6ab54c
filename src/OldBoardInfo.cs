/*
 * An older layout of the same board info panel behind IBoardInfo. Unlike NewBoardInfo, it prefixes
 * pip counts with localized colour labels, uses a real Toggle for doubling, keeps a separate point
 * text and currency object per player, and moves the amount texts left for a match. On enable it
 * shows the game id object.
 */
using System.Collections.Generic;
using ShortBackgammon;
using UnityEngine;
using UnityEngine.UI;

public class OldBoardInfo : MonoBehaviour, IBoardInfo
{
    [SerializeField]
    private UIController uiController;
    [SerializeField]
    private Text gameIdText;
    [SerializeField]
    private Text rateText;
    [SerializeField]
    private Toggle doublingToggle;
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
    private Text player1PointText;
    [SerializeField]
    private Text player2PointText;
    [SerializeField]
    private GameObject player1CurrencyObj;
    [SerializeField]
    private GameObject player2CurrencyObj;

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
    private Text matchText;

    [SerializeField]
    private GameObject gameIdObject;


    public void SetupGameId(string gameId)
    {
        this.gameIdText.text = LocalizationManager.LangDictionary["GameID"] + ": " + gameId;
    }
    public void SetRate(string rate)
    {
        this.rateText.text = rate;
    }
    /// <summary>
    /// The key names are crossed: topPipsLabel starts with the PipsBlack label. They are swapped back
    /// only when the local player is second.
    /// </summary>
    public void SetPlayerPips(int firstPlayerPips, int secondPlayerPips, bool localPlayerIsSecond, bool localPlayerInitiator, bool localPlayerInGame)
    {
        string topPipsLabel = LocalizationManager.LangDictionary["Different.PipsBlack"];
        string bottomPipsLabel = LocalizationManager.LangDictionary["Different.PipsWhite"];

        if (localPlayerIsSecond)
        {
            topPipsLabel = LocalizationManager.LangDictionary["Different.PipsWhite"];
            bottomPipsLabel = LocalizationManager.LangDictionary["Different.PipsBlack"];
        }
        // The initiator, or anyone not in the game, gets the second player's pips on top. Other
        // gamers get the counts swapped, while each label stays at its position. Example: when the
        // local player is second and the initiator, the top text reads the PipsWhite label
        // followed by the second player's pips.
        if (localPlayerInitiator || !localPlayerInGame)
        {
            this.topPlayerPipsText.text = topPipsLabel + secondPlayerPips;
            this.bottomPlayerPipsText.text = bottomPipsLabel + firstPlayerPips;
        }
        else
        {
            this.bottomPlayerPipsText.text = bottomPipsLabel + secondPlayerPips;
            this.topPlayerPipsText.text = topPipsLabel + firstPlayerPips;
        }
    }
    private void OnEnable()
    {
        gameIdObject.SetActive(true);
    }

    public void SetupCurrencyImages(int currency, bool match = false, bool longgammon = false)
    {
        // A tournament counts as diamonds for the sprites and, like a match, hides both per-player
        // currency images.
        bool tournament = (currency == GameCurrencyCode.TOURNAMENT);

        foreach (Image currencyImage in currencyImages)
        {
            currencyImage.sprite = tournament || currency == GameCurrencyCode.DIAMONDS ? diamondSprite : goldSprite;
        }

        player1CurrencyImage.gameObject.SetActive(!match && !tournament);
        player2CurrencyImage.gameObject.SetActive(!match && !tournament);
        // A match moves both amount texts to x -55 while keeping y and z. Both start at "Point:
        // 0", and the match label reads e.g. "5 point" from the long or short backgammon match
        // points.
        if (match)
        {
            RectTransform rt1 = player1AmountText.GetComponent<RectTransform>();
            rt1.localPosition = new Vector3(-55, rt1.localPosition.y, rt1.localPosition.z);
            RectTransform rt2 = player2AmountText.GetComponent<RectTransform>();
            rt2.localPosition = new Vector3(-55, rt2.localPosition.y, rt2.localPosition.z);

            this.player1AmountText.text = "Point: 0";
            this.player2AmountText.text = "Point: 0";
            matchText.text = (longgammon ? GameUtil.GetLBMatchPoints() : GameUtil.GetSBMatchPoints()) + " point";
            matchText.gameObject.SetActive(true);
        }
    }

    public void UpdatePlayerInfo(Participant participant, bool firstPlayer, MatchData matchData, int maxRateFactor, BackgammonGame game)
    {
        // isRandomPlayer stays true unless the local user id appears among the first gamers.Count
        // entries of participants.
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

        // The doubling toggle shows only for a found user with maxRateFactor above 1. A maxPoints
        // of 0 shows the currency objects and hides the point texts, and any other value does the
        // reverse, so one element of each pair is visible.
        this.doublingToggle.gameObject.SetActive(!isRandomPlayer && maxRateFactor > 1);
        player1CurrencyObj.SetActive(matchData.maxPoints == 0);
        player2CurrencyObj.SetActive(matchData.maxPoints == 0);
        player1PointText.gameObject.SetActive(matchData.maxPoints != 0);
        player2PointText.gameObject.SetActive(matchData.maxPoints != 0);
        if (firstPlayer)
        {
            this.player1NameText.text = participant.nickname;
            this.player1Avatar.LoadAvatar(participant.avatar);
            // With no match points, the balance is also stored in the UIController and shown via
            // Convert.ToInt32. In a match, e.g. "3 point" goes to the separate point text, and the
            // amount text keeps its "Point: 0" from SetupCurrencyImages.
            if (matchData.maxPoints == 0)
            {
                this.uiController.Player1Amount = participant.balance;
                this.player1AmountText.text = System.Convert.ToInt32(participant.balance).ToString();
            }
            else
            {
                player1PointText.text = participant.winPoints + " point";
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
                player2PointText.text = participant.winPoints + " point";
            }
        }
    }
}
