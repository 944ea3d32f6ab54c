/*
 * Runs the in-game UI of a backgammon board scene: player names, avatars, amounts, currency icons,
 * pip and spectator counts, and the opening and hiding of the game's popups. Most popups are
 * reached through gamePopupController, whose getters are called again on every property access, so
 * that reference must be set before any popup method runs. There are two parallel sets of widgets,
 * the plain ones and the ones suffixed New; boardType picks between them in some methods, while
 * others update both sets. Start connects tournament lobby events from a
 * TournamentLobbyMessagesHandler found in the scene, if there is one, to methods here, and
 * OnDestroy removes the same handlers. Delayed hides and moves use MonoBehaviour.Invoke with
 * method names as strings, so those private method names must stay in step with the strings.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UIController : MonoBehaviour {
    /// <summary>
    /// BaseBoard selects the plain fields and other values take the else branches that use the New
    /// fields, though AnimateTimeBank acts only for BaseBoard and WoodenBoard.
    /// </summary>
    public BoardType boardType;

    public GamePopupController gamePopupController;

    /// <summary>
    /// Set in Start only when such a handler exists in the scene and null otherwise; OnDestroy
    /// checks this before unsubscribing.
    /// </summary>
    private TournamentLobbyMessagesHandler tMessagesHandler;

	/// <summary>
	/// These popup properties hold no reference of their own: each read calls the matching getter
	/// on gamePopupController, so a null controller makes every one of them throw.
	/// </summary>
	public PlayerWinPopup playerWinPopup { get { return gamePopupController.GetWinPopup(); } }
	public TournamentWinPopup tWinPopup { get { return gamePopupController.GetTournamentWinPopup(); } }
	public ConfirmDialog confirmDialog { get { return gamePopupController.GetConfirmDialog(); } }
	public BothPlayersDisconnectedPopup bothPlayersDisconnectedPopup { get { return gamePopupController.GetBothPlayerDisconnectedPopup(); } }
	public TournamentConfirmDialog tournamentConfirmDialog { get { return gamePopupController.GetTournamentConfimDialog(); } }
	public TournamentWelcomeWindow tWelcomeWindow { get { return gamePopupController.GetTournamentWelcomeWindow(); } }

	public InfoPopup infoPopup { get { return gamePopupController.GetInfoPopup(); } }
	public WaitingPopup waitingPopup { get { return gamePopupController.GetWaitingPopup(); } }
	private GameObject doublingWaitingPopup { get { return gamePopupController.GetDoublingWaitingPopup(); } }
	private GaveUpConfirmDialog gaveUpConfirmDialog { get { return gamePopupController.GetGaveUpConfirmDialog(); } }
	private GaveUpConfirmDialogMatch gaveUpConfirmDialogMatch { get { return gamePopupController.GetGaveUpConfirmDialogMatch(); } }
	private GameObject gaveUpWaiting { get { return gamePopupController.GetGaveUpWaiting(); } }
	public RandomSlider rndSlider { get { return gamePopupController.GetRandomSlider(); } }

	[SerializeField]
	private Toggle doublingToggle;

	[SerializeField]
	private Toggle doublingToggleNew;

	[SerializeField]
    private Text matchText;

	[SerializeField]
	private Text matchTextNew;

    [SerializeField]
	private GameObject matchTextObjectNew;

    [SerializeField]
    private Text player1NameText;
    [SerializeField]
    private Text player2NameText;

	[SerializeField]
    private Text player1AmountText;
    [SerializeField]
    private Text player2AmountText;

	[SerializeField]
	private Image player1CurrencyImage;

	[SerializeField]
	private Image player2CurrencyImage;

	[SerializeField]
    private GameObject pointTextObject1player;
    [SerializeField]
    private GameObject pointTextObject2player;

	[SerializeField]
	private Image[] currencyImages;

	[SerializeField]
	private Sprite diamondSprite;

	[SerializeField]
	private Sprite goldSprite;

	[SerializeField]
	private InGameRateTextController rateText;

	[SerializeField]
	private DoublingDialogTextSwitcher doublingConfirmFromTextSwitcher;

	[SerializeField]
	private DoublingDialogTextSwitcher doublingConfirmToTextSwitcher;

	[SerializeField]
	private GameObject rateNewBoardObj;

	[SerializeField]
	private GameObject rateTextHeader;

	[SerializeField]
	private Text tournamentNameText;

	[SerializeField]
	private Text tournamentNameTextNew;

	[SerializeField]
	private AvatarLoader player1Avatar;

	[SerializeField]
	private AvatarLoader player2Avatar;

	[SerializeField]
	private Button undoButton;

	[SerializeField]
	private Button menuButton;

	[SerializeField]
	private Button menuButtonNew;

	[SerializeField]
	private Button doublingButton;

	[SerializeField]
	private Button doublingButtonNew;

	/// <summary>
	/// Must be assigned whenever a lobby handler is present, because Start subscribes its
	/// StartTimer.
	/// </summary>
	public TournamentGameTimer tGameTimer;

	public TournamentPrizePopupController tPrizePopup;

	public Revengefillamount doubleButtonTimerFillamount;

	[SerializeField]
	private GameObject rngErrorMessage;

	public BoardsController boardsController;

	[SerializeField]
	private DoublingConfirmDialog doublingConfirmDialog;

	/// <summary>
	/// Must be assigned whenever a lobby handler is present, because Start subscribes its
	/// ShowWaitingPopup.
	/// </summary>
	public TournamentWaitingPopup tWaitingPopup;

	[SerializeField]
	private Text playerDisconnectedCountLeft;

	[SerializeField]
	private MarsInfoPopup marsInfoPopup;

	[SerializeField]
	private Text notificationText;

	[SerializeField]
	private Text gameIDText;

	[SerializeField]
	private GameObject serverMarker;

	[SerializeField]
	private Button bottomPlayerTimeBankButton;
	
	[SerializeField]
	private Button bottomPlayerTimeBankButtonNew;
	
	[SerializeField]
	private Text topPlayerTimeBankAnimationText;

	[SerializeField]
	private Text topPlayerTimeBankAnimationTextNew;
	
	[SerializeField]
	private Text bottomPlayerTimeBankAnimationText;
	
	[SerializeField]
	private Text bottomPlayerTimeBankAnimationTextNew;

	[SerializeField]
	private Text topPips;

	[SerializeField]
	private Text bottomPips;

    public RandomInput rndInput;

	public TextTimer rngTimer;

	public TextTimer rngTimerNew;

	public TextTimer moveTimer;

	public TextTimer moveTimerNew;

	public TextTimer doublingButtonTimer;
	
	public TextTimer doublingButtonTimerNew;

	public GameObject topTimerGameObject;
	public GameObject bottomTimerGameObject;
	public GameObject topTimerGameObjectNew;
	public GameObject bottomTimerGameObjectNew;

	public Button ExitButtonSpectatorNew;
	
	public DoubleDice doubleDice;

	/// <summary>
	/// Anchor positions for the doubling die, read from boardsController at each access.
	/// </summary>
	public RectTransform middleDoubleDicePosition {get { return boardsController.MiddlePlayerDicePosition; }}
	public RectTransform topDoubleDicePosition {get { return boardsController.TopPlayerDicePosition; }}
	public RectTransform bottomDoubleDicePosition {get { return boardsController.BottomPlayerDicePosition; }}

	public bool IsDoublingToggleOn
    {
        get
        {
			// A toggle that is inactive or disabled counts as off even when its isOn flag is set,
			// so hiding its object, as UpdatePlayerInfoShort does, makes this read false.
			if (boardType == BoardType.BaseBoard)
			{
				return doublingToggle.isActiveAndEnabled && doublingToggle.isOn;
			}
			else
			{
				return doublingToggleNew.isActiveAndEnabled && doublingToggleNew.isOn;
			}
        }
    }

	public Button DoubleButton { get { return doublingButton; } }
	public Button DoubleButtonNew { get { return doublingButtonNew; } }

	/// <summary>
	/// Amounts are only stored here; neither setter writes to player1AmountText or
	/// player2AmountText.
	/// </summary>
	private float player1Amount;
	
	public float Player1Amount
	{
		get
		{
			return player1Amount;
		}
		set
		{
            player1Amount = value;
		}
    }

	private float player2Amount;

	public float Player2Amount
	{
		get
		{
			return player2Amount;
		}
		set
		{
			player2Amount = value;
		}
	}

	/// <summary>
	/// Write-only: the value goes straight into the pip text with no formatting.
	/// </summary>
	public string TopPlayerPips
	{
		set
		{
            topPips.text = value;
		}
	}

	public string BottomPlayerPips
	{
		set
		{
			bottomPips.text = value;
		}
	}
	
	public Sprite Player1AvatarSprite
	{
		get
		{
			return player1Avatar.avatarImage.sprite;
		}
	}
	
	public Sprite Player2AvatarSprite
	{
		get
		{
			return player2Avatar.avatarImage.sprite;
		}
	}

	/// <summary>
	/// Write-only pass-through; showing the id is left to boardsController.
	/// </summary>
	public string CurrentGameId
	{
		set
		{
			boardsController.SetupGameId(value);
		}
	}

	public bool LocalPlayerIsServer
	{
		set
		{
			serverMarker.SetActive(value);
		}
	}

	private void Start()
	{
        // Application.targetFrameRate is global, so the 30 frames per second cap stays in force
        // after this scene unloads.
        Application.targetFrameRate = 30;
        
		tMessagesHandler = FindObjectOfType<TournamentLobbyMessagesHandler>();

		// Lobby events are hooked up only when a handler exists; each += here has a matching -= in
		// OnDestroy, so adding an event here means adding its removal there too.
		if (tMessagesHandler != null)
		{
			tMessagesHandler.showInfoPopup += ShowInfoPopup;
			tMessagesHandler.showTournamentConfirmDialog += gamePopupController.ShowTournamentConfirmDialog;
			tMessagesHandler.showWaitingPopup += waitingPopup.ShowDialog;
			tMessagesHandler.tournamentLastReminder += tWaitingPopup.ShowWaitingPopup;
			tMessagesHandler.startTournamentGameTimer += tGameTimer.StartTimer;
			tMessagesHandler.showPrizePopup += ShowTournamentWinPopup;
			tMessagesHandler.transitionNextStageRecieved += TransitionNextStageRecieved;
		}

		// The spectator exit button asks for confirmation; confirming loads the menu scene,
		// declining runs no action, and 0 passes no auto-decline time.
		ExitButtonSpectatorNew.onClick.AddListener(()=>{
			ShowConfirmDialog(
				"Выход",
				"Вы действительно хотите покинуть игру?",
				()=>{SceneManager.LoadScene("menu");},
				null,0f);
		});
	}

	void OnDestroy()
	{
		// Removes the delegates added in Start so the handler keeps no references into this
		// component after it is destroyed; method-group delegates compare equal by target and
		// method, so newly created ones still match.
		if (tMessagesHandler != null)
		{
			tMessagesHandler.showInfoPopup -= ShowInfoPopup;
			tMessagesHandler.showTournamentConfirmDialog -= gamePopupController.ShowTournamentConfirmDialog;
			tMessagesHandler.showWaitingPopup -= waitingPopup.ShowDialog;
			tMessagesHandler.tournamentLastReminder -= tWaitingPopup.ShowWaitingPopup;
			tMessagesHandler.startTournamentGameTimer -= tGameTimer.StartTimer;
			tMessagesHandler.showPrizePopup -= ShowTournamentWinPopup;
			tMessagesHandler.transitionNextStageRecieved -= TransitionNextStageRecieved;
		}
	}

	public void ShowRemotePlayerConfirmationPopup(long userId, string avatar, string name, string money, bool diamond,float currentTime)
	{
		gamePopupController.ShowRemotePayerConfirmDialog(userId,avatar,name,money,diamond,currentTime);

	}

	public void HideRemotePlayerConfirmationPopup()
	{
		gamePopupController.SetActiveRemoteConfiemDialog(false);
	}

	public void ShowRemotePlayerConfirmationWaitingPopup()
	{
		gamePopupController.SetActiveRemoteConfirmWaitingPopup(true);
	}

	public void HideRemotePlayerConfirmationWaitingPopup()
	{
		gamePopupController.SetActiveRemoteConfirmWaitingPopup(false);
	}

	public void ShowUndoButton()
	{
		undoButton.gameObject.SetActive(true);
	}
	
	public void HideUndoButton()
	{
		undoButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Both button sets change together whatever boardType is. Each button must carry a Canvas
	/// component, whose overrideSorting is on only while the button is interactable, so an active
	/// button draws with its own sort order.
	/// </summary>
	public void SetDoubleButtonInteractable(bool interactable)
	{
		doublingButton.interactable=interactable;
		doublingButtonNew.interactable=interactable;
		doublingButton.GetComponent<Canvas>().overrideSorting = interactable;
		doublingButtonNew.GetComponent<Canvas>().overrideSorting = interactable;
	}

	public void SetRate(string rate)
	{
		rateText.Text = rate;
	}

	/// <summary>
	/// Switches the header from rate to tournament: the rate text, the new board's rate object and
	/// the rate header are hidden, and both name texts get a fixed heading line, a newline, then
	/// the name.
	/// </summary>
	public void SetTournamentName(string name)
	{
		rateText.gameObject.SetActive(false);
		rateNewBoardObj.SetActive(false);
		rateTextHeader.SetActive(false);
		string tournamentName = "Турнир:\n" + name;
		tournamentNameText.text = tournamentName;
		tournamentNameTextNew.text = tournamentName;
		tournamentNameTextNew.gameObject.SetActive(true);
		tournamentNameText.gameObject.SetActive(true);
	}

	/// <summary>
	/// Passes the arguments on in the popup's own order, action before delay; with the defaults
	/// there is no close action and a delay of 0.
	/// </summary>
	public void ShowInfoPopup(string header, string message, float closeDelay = 0, System.Action closeAction = null)
	{
		infoPopup.ShowDialog(header, message, closeAction, closeDelay);
	}

	public void ShowWinMatchGamePopup(string message, string avatar, BackgammonGame game)
	{
		gamePopupController.ShowWinMatchGamePopup(message, avatar, game);
	}

	public void CloseInfoPopup()
	{
		infoPopup.gameObject.SetActive(false);
	}

	public void ShowRngErrorMessage()
	{
		rngErrorMessage.gameObject.SetActive(true);
		// Hides the message after 2 seconds through HideRngErrorMessage, called by name.
		Invoke("HideRngErrorMessage",2f);
	}

	private void HideRngErrorMessage()
	{
		rngErrorMessage.gameObject.SetActive(false);
	}

	public void ShowMarsInfoPopup()
	{
		// The popup appears only while PlayerPrefs lacks the MarsAfterMovesToggle key; the stored
		// value is never read, so any value suppresses it.
		if(!PlayerPrefs.HasKey("MarsAfterMovesToggle"))
		{
			marsInfoPopup.ShowDialog();
		}
	}

	public void ShowConfirmDialog(string header, string message, System.Action confirmAction, System.Action declineAction = null, float autoDeclineTime = 0f)
	{
		confirmDialog.ShowDialog(header, message, confirmAction, declineAction, autoDeclineTime);
	}

	public void ShowMatchGaveUpPopup(System.Action endGame, System.Action endMatch)
	{
		gaveUpConfirmDialogMatch.ShowDialog(endGame, endMatch);
	}

	public void ShowDoublingDialog(string header, string message, float newRate, System.Action confirmAction, System.Action declineAction, float autoDeclineTime, bool matchGame)
	{
		// The from-side text switcher uses rate wording only outside match games, set before the
		// controller opens the dialog.
		doublingConfirmFromTextSwitcher.RateText = !matchGame;
		gamePopupController.ShowDoublingDialog(header, message, newRate, confirmAction, declineAction, autoDeclineTime);
	}

	public void HideConfirmDialog()
	{
		confirmDialog.gameObject.SetActive(false);
	}

	public void ShowDoublingConfirmDialog(string header, string message, float newRate, System.Action confirmAction, bool match, System.Action declineAction = null, float autoDeclineTime = 0f, bool redoubleAvailable=false, System.Action redoubleAction=null)
	{
		Debug.Log("ShowDoublingTo match = " + match.ToString());
		// Same switch for the to-side text; redoubleAvailable and redoubleAction are passed to the
		// controller unchanged.
		doublingConfirmToTextSwitcher.RateText = !match;
		gamePopupController.ShowDoublingConfirmDialog(header, message, newRate, confirmAction, declineAction, autoDeclineTime,redoubleAvailable,redoubleAction);
	}

	public void HideDoublingConfirmPopup()
	{
		// Uses the serialized doublingConfirmDialog field directly rather than a controller
		// getter.
		doublingConfirmDialog.gameObject.SetActive(false);
	}

	public void ShowDoublingWaitingPopup()
	{
		doublingWaitingPopup.SetActive(true);
	}

	public void HideDoublingWaitingPopup()
	{
		doublingWaitingPopup.SetActive(false);
	}

	private void OnEnable()
    {
    }

	public void UpdatePlayerInfo(PlayersInfo playersInfo, bool localPlayerIsSecond)
	{
		// True puts the first player's name, avatar and amount into slot 1 and the second player's
		// into slot 2; false swaps them, so the player1 widgets then show the second player.
		if(localPlayerIsSecond)
		{
			player1NameText.text = playersInfo.firstPlayerName;
			player1Avatar.LoadAvatar(playersInfo.firstPlayerAvatar);
			Player1Amount = playersInfo.firstPlayerAmount;
			
			player2NameText.text = playersInfo.secondPlayerName;
			player2Avatar.LoadAvatar(playersInfo.secondPlayerAvatar);
			Player2Amount = playersInfo.secondPlayerAmount;
		}
		else
		{
			player2NameText.text = playersInfo.firstPlayerName;
			player2Avatar.LoadAvatar(playersInfo.firstPlayerAvatar);
			Player2Amount = playersInfo.firstPlayerAmount;
			
			player1NameText.text = playersInfo.secondPlayerName;
			player1Avatar.LoadAvatar(playersInfo.secondPlayerAvatar);
			Player1Amount = playersInfo.secondPlayerAmount;
		}
	}

	public void UpdatePlayerInfoShort(ShortBackgammon.Participant participant, bool firstPlayer, MatchData matchData, int maxRateFactor, BackgammonGame game)
	{
		// The viewer counts as a spectator unless the local user id appears among the game's
		// participants; the loop stops at the first match.
		bool isSpectator = true;

		List<ShortBackgammon.Participant> participants = game.GetGamers();
		for (int p = 0; p < participants.Count; p++)
		{
			if (game.participants[p].user_id == UserDataManager.Instance.id)
			{
				isSpectator = false;
				break;
			}
		}
		// Doubling toggles are shown only to a participant and only when maxRateFactor exceeds 1;
		// with maxRateFactor 1 they are hidden for everyone.
		doublingToggle.gameObject.SetActive(!isSpectator && maxRateFactor>1);
		doublingToggleNew.GetComponentInParent<Transform>().gameObject.SetActive(!isSpectator && maxRateFactor > 1);
		
		// firstPlayer picks which slot this one participant fills, so filling both slots takes one
		// call per participant.
		if(firstPlayer)
		{
			player1NameText.text = participant.nickname;
			player1Avatar.LoadAvatar(participant.avatar);
			// With maxPoints 0 the balance is stored in the amount field; with any other value
			// winPoints goes straight into the amount text, so winPoints 3 shows "3".
			if (matchData.maxPoints == 0)
			{
				Player1Amount = participant.balance;
			}
			else
			{
				player1AmountText.text = participant.winPoints.ToString();
			}

		}
		else
		{
			player2NameText.text = participant.nickname;
			player2Avatar.LoadAvatar(participant.avatar);

			if (matchData.maxPoints == 0)
			{
				Player2Amount = participant.balance;
			}
			else
			{
                player2AmountText.text = participant.winPoints.ToString();
			}
		}
	}

	public void SetupCurrencyImages(int currency, bool match = false, bool longgammon = false)
	{
		// Tournament and diamond currencies use the diamond sprite and anything else uses the gold
		// sprite, on every image in currencyImages.
		bool tournament = currency == GameCurrencyCode.TOURNAMENT;
		foreach(Image currencyImage in currencyImages)
		{
			currencyImage.sprite = (tournament || currency == GameCurrencyCode.DIAMONDS) ? diamondSprite : goldSprite;
		}

		// Player currency icons show only when the game is neither a match nor a tournament.
		player1CurrencyImage.gameObject.SetActive(!match && !tournament);
		player2CurrencyImage.gameObject.SetActive(!match && !tournament);
		
		// A match resets both score texts to "0" and shows the target points, from
		// GameUtil.GetLBMatchPoints when longgammon is true and GetSBMatchPoints otherwise.
		if(match)
		{
			player1AmountText.text = "0";
			player2AmountText.text = "0";
			matchText.text = longgammon ? GameUtil.GetLBMatchPoints().ToString() : GameUtil.GetSBMatchPoints().ToString();
			matchTextNew.text = longgammon ? GameUtil.GetLBMatchPoints().ToString() : GameUtil.GetSBMatchPoints().ToString();
			matchTextObjectNew.SetActive(true);
			matchText.gameObject.SetActive(true);
		}

		// Tournament games outside a match hide the amount texts; currency TOURNAMENT with match
		// false gives diamond sprites, no currency icons and no amounts.
		if(tournament && !match)
		{
			player1AmountText.gameObject.SetActive(false);
			player2AmountText.gameObject.SetActive(false);
		}
	}

	public void ClosePlayerWinPopup() {
		playerWinPopup.gameObject.SetActive(false);
	}

	public void ShowIngameMenu()
	{
		gamePopupController.GetInGameMenu().SetActive(true);
	}

	public void HideIngameMenu()
	{
		gamePopupController.GetInGameMenu().SetActive(false);
	}

	public void StartPlayerDisconnectedTimer(ShortBackgammon.Participant participant, float countdown, float currentTime, string playerName, bool localPlayerInGame, int disconnectionLeft, float fullTimerAmount, System.Action expiredAction = null)
	{
		gamePopupController.SetActivePlayerDisconnectedTimer(true);
		gamePopupController.ShowPlayerDisconnectedPopup(playerName, participant.avatar,participant.user_id, countdown,currentTime, expiredAction,fullTimerAmount);
		// The remaining-disconnections line shows only for a local player in the game and when
		// disconnectionLeft is not -1; 2 gives the localized label followed by 2, and any other
		// case clears the line.
		if (localPlayerInGame && disconnectionLeft!=-1)
		{
			playerDisconnectedCountLeft.text = LocalizationManager.LangDictionary["LongBackgammon.BlackoutsCount"] + disconnectionLeft;
		}
		else
		{
			playerDisconnectedCountLeft.text = "";
		}
	}

	public void HidePlayerDisconnectedTimer()
    {
		Debug.Log("HidePlayerDisconnectedTimer");
		// Passes null as the expiry callback before hiding, then hides the timer and the popup for
		// both players being disconnected.
		gamePopupController.SetTimerHasExpiredPlayerDisconnectedTimer(null);
		gamePopupController.SetActivePlayerDisconnectedTimer(false);
		gamePopupController.GetBothPlayerDisconnectedPopup().Hide();
	}

	public void SetPlayerWaitingMessage(bool value)
	{
        // Three entry points to the same controller switch; this one takes the state as an
        // argument.
        gamePopupController.ActiveWaitingPopup(value);
	}

	public void ShowPlayerWaitingMessage()
	{
		Debug.Log("ShowPlayerWaitingMessage");
		gamePopupController.ActiveWaitingPopup(true);
	}

	public void HidePlayerWaitingMessage()
	{
		gamePopupController.ActiveWaitingPopup(false);
	}

	public void ShowConnectionLostPopup()
	{
		// Closes the give-up dialog first so it is not left open alongside the connection-lost
		// popup; hiding closes it as well.
		gaveUpConfirmDialog.gameObject.SetActive(false);
		gamePopupController.SetActiveConnectionLostPopup(true);
	}

	public void HideConnectionLostPopup()
	{
		gaveUpConfirmDialog.gameObject.SetActive(false);
		gamePopupController.SetActiveConnectionLostPopup(false);
	}

	public void ShowNotification(string message)
	{
		notificationText.text = message;
		// Needs an Animator on the same object as notificationText; the animate trigger plays the
		// notification.
		notificationText.GetComponent<Animator>().SetTrigger("animate");
	}

	/// <summary>
	/// Looked up live, like the popup properties above.
	/// </summary>
	public GameObject revengeWaitPopup { get { return gamePopupController.GetRevengeWaitingPopup(); } }

	public void HideRevengePopup(bool playerDecline)
    {
        // Acts only while the revenge waiting popup is open, so a repeated call does nothing. The
        // info popup says whether the opponent declined or left, gets a close delay of 5, and on
        // close finds the PlayerWinPopup in the scene and runs its exit action.
        if(revengeWaitPopup.activeSelf)
        {
			infoPopup.ShowDialog(
			LocalizationManager.LangDictionary["Revenge"],
			LocalizationManager.LangDictionary["Opponent"] + " " + (playerDecline ? LocalizationManager.LangDictionary["LongBackgammon.DeclinedOffer"] : LocalizationManager.LangDictionary["LongBackgammon.CameOut"]),
			() => {
				FindObjectOfType<PlayerWinPopup>().ExitButtonAction();
			},
			5f);

			revengeWaitPopup.SetActive(false);
		}
	}

	public void CloseRevengePopup()
    {
		revengeWaitPopup.gameObject.SetActive(false);
    }

	public void ShowGaveUpDialog(System.Action onConfirmOneRateAction, System.Action onConfirmTwoRateAction)
	{
		gaveUpConfirmDialog.ShowDialog(onConfirmOneRateAction, onConfirmTwoRateAction);
	}

	public void CloseGaveUpDialog()
	{
		gaveUpConfirmDialog.gameObject.SetActive(false);
	}

	public void ShowGaveUpWaiting()
	{
		gaveUpWaiting.gameObject.SetActive(true);
		// CancelInvoke restarts the 10 second auto-close, so a second call 8 seconds after the
		// first keeps the popup up for a full 10 more seconds instead of 2.
		CancelInvoke("CloseGaveUpWaiting");
		Invoke("CloseGaveUpWaiting",10f);
	}

	public void CloseGaveUpWaiting()
	{
		gaveUpWaiting.gameObject.SetActive(false);
	}

	public void SetupSpectatorUI()
	{
		// BaseBoard relabels the existing menu button as the exit button; other boards show the
		// separate spectator exit button and hide the doubling and menu buttons.
		if(boardType == BoardType.BaseBoard)
		{
			menuButton.GetComponentInChildren<Text>().text = LocalizationManager.LangDictionary["Profile.Exit"];
		}
		else
		{
			ExitButtonSpectatorNew.gameObject.SetActive(true);
			doublingButtonNew.gameObject.SetActive(false);
			menuButtonNew.gameObject.SetActive(false);
			ExitButtonSpectatorNew.GetComponentInChildren<Text>().text = LocalizationManager.LangDictionary["Profile.Exit"];
		}

		// One second later MoveExitButton moves the button, called by name.
		Invoke("MoveExitButton",1f);
	}

	private void MoveExitButton()
	{
		// Forces a canvas layout pass, then moves the exit button under this object; SetParent
		// keeps the world position by default, so the button stays where the layout placed it.
		Canvas.ForceUpdateCanvases();
		if (boardType == BoardType.BaseBoard)
		{
			menuButton.transform.SetParent(transform);
		}
		else
		{
            ExitButtonSpectatorNew.transform.SetParent(transform);
		}
	}

	public GameObject spectatorNew;

	public int SpectatorsCount
	{
		set
		{
			// The spectator object shows only for a count above 0; negative values are clamped for
			// the text, so -2 shows "0" with the object hidden.
			spectatorNew.SetActive(value>0);
			int count = Mathf.Max(0,value);
			spectatorCountText.text = count.ToString();
			spectatorCountTextNew.text = count.ToString();
			// The animator's show flag is written only when it differs from the wanted state, so
			// repeated counts leave it untouched.
			if (count>0)
			{
				if (!spectatorsCountAnimator.GetBool("show"))
				{
					spectatorsCountAnimator.SetBool("show",true);
				}
			}
			else
			{
				if (spectatorsCountAnimator.GetBool("show"))
				{
					spectatorsCountAnimator.SetBool("show",false);
				}
			}
		}
	}

	public Animator spectatorsCountAnimator;
	public Text spectatorCountText;
	public Text spectatorCountTextNew;

	public void ShowTimeBank()
	{
		// Shows or hides the parents of both time bank buttons, whatever boardType is.
		bottomPlayerTimeBankButton.transform.parent.gameObject.SetActive(true);
		bottomPlayerTimeBankButtonNew.transform.parent.gameObject.SetActive(true);
	}

	public void HideTimeBank()
	{
		bottomPlayerTimeBankButton.transform.parent.gameObject.SetActive(false);
		bottomPlayerTimeBankButtonNew.transform.parent.gameObject.SetActive(false);
	}

	public void AnimateTimeBank(bool localPlayerInGame, bool movingPlayerIsLocal, bool firstPlayerIsMoving)
	{
		if (boardType == BoardType.BaseBoard)
		{
			// For a participant the local mover is at the bottom and also sees the remaining bank,
			// TimeBanksCount times 20 seconds, so 3 banks show 60; the opponent is at the top.
			// Spectators see the first player at the bottom.
			if (localPlayerInGame)
			{
				if (movingPlayerIsLocal)
				{
					bottomPlayerTimeBankAnimationText.text = "+ 20 " + LocalizationManager.LangDictionary["Sec"] + "\n     "+ LocalizationManager.LangDictionary["Residue"] + " - " + UserDataManager.Instance.TimeBanksCount*20 + " " + LocalizationManager.LangDictionary["Sec"];
					// The trigger goes to the first Animator found on the text or its parents.
					bottomPlayerTimeBankAnimationText.GetComponentInParent<Animator>().SetTrigger("timeBankAnimation");
				}
				else
				{
					topPlayerTimeBankAnimationText.text = "+ 20 " + LocalizationManager.LangDictionary["Sec"];
					topPlayerTimeBankAnimationText.GetComponentInParent<Animator>().SetTrigger("timeBankAnimation");
				}
			}
			else
			{
				if (firstPlayerIsMoving)
				{
					bottomPlayerTimeBankAnimationText.text = "+ 20 " + LocalizationManager.LangDictionary["Sec"];
					bottomPlayerTimeBankAnimationText.GetComponentInParent<Animator>().SetTrigger("timeBankAnimation");
				}
				else
				{
					topPlayerTimeBankAnimationText.text = "+ 20 " + LocalizationManager.LangDictionary["Sec"];
					topPlayerTimeBankAnimationText.GetComponentInParent<Animator>().SetTrigger("timeBankAnimation");
				}
			}
		}
		else if(boardType==BoardType.WoodenBoard)
		{
			// Same placement rules for the wooden board's widgets; board types other than these
			// two get no animation.
			if (localPlayerInGame)
			{
				if (movingPlayerIsLocal)
				{
					bottomPlayerTimeBankAnimationTextNew.text = "+ 20 " + LocalizationManager.LangDictionary["Sec"] + "\n     "+ LocalizationManager.LangDictionary["Residue"] + " - " + UserDataManager.Instance.TimeBanksCount*20 + " " + LocalizationManager.LangDictionary["Sec"];
					bottomPlayerTimeBankAnimationTextNew.GetComponentInParent<Animator>().SetTrigger("timeBankAnimation");
				}
				else
				{
					topPlayerTimeBankAnimationTextNew.text = "+ 20 " + LocalizationManager.LangDictionary["Sec"];
					topPlayerTimeBankAnimationTextNew.GetComponentInParent<Animator>().SetTrigger("timeBankAnimation");
				}
			}
			else
			{
				if (firstPlayerIsMoving)
				{
					bottomPlayerTimeBankAnimationTextNew.text = "+ 20 " + LocalizationManager.LangDictionary["Sec"];
					bottomPlayerTimeBankAnimationTextNew.GetComponentInParent<Animator>().SetTrigger("timeBankAnimation");
				}
				else
				{
					topPlayerTimeBankAnimationTextNew.text = "+ 20 " + LocalizationManager.LangDictionary["Sec"];
					topPlayerTimeBankAnimationTextNew.GetComponentInParent<Animator>().SetTrigger("timeBankAnimation");
				}
			}
		}
	}

	public void ShowTouranametWelcomePopup(BackgammonGame game)
	{
		tWelcomeWindow.ShowWelcomeWindow(game);
	}
	
	private void ShowTournamentWinPopup(WinMessageData data)
	{
		// Closes the tournament win popup before the prize popup shows the received data.
		tWinPopup.Hide();
		tPrizePopup.ShowPopup(data);
	}

	private void TransitionNextStageRecieved(TournamentReminderRecievedData data)
	{
		// Clears the tournament waiting and win popups, then shows a fixed header and a message
		// built from the tournament name and stageId; closing it loads the menu scene.
		tWaitingPopup.Hide();
        tWinPopup.Hide();
		string header = "Поздравляем";
		string message = "Турнир: " + data.content.tournamentName + "\nВ результате жеребьевки вы автоматически проходите в следующий тур!\nТур: " + data.content.stageId;

		infoPopup.ShowDialog(header, message, () =>
		{
			SceneManager.LoadScene("menu");
		});
	}
}
