/*
 * Collects the settings for a new short backgammon game and sends the create request to
 * ShortBackgammonLobbyMessageHandler. OnEnable restores the settings saved in PlayerPrefs, or
 * picks defaults when none are saved. The tab, doubling and rate inputs adjust the visible
 * controls and the "proschet" text as the player edits. CreateGame saves the settings only for tab
 * 1, builds the request and hides the popup. OnDisable clears the rate, so every opening starts
 * with the create button disabled until a positive rate is typed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ShortBackgammon
{
	public class CreateGameShortBackgammonPopup : PopupComponent
	{
		public RectTransform contentRect;
		public OddNumbersSlider pointsSlider;
		public GameObject toggles2;
		public GameObject matchPointsContainer;
		public TabsController tabsController;
		public InputField rateInput;
		public CurrencyToggle currencyToggle;
		public Toggle privateGameToggle;
		public Toggle doublingToggle;
		public Toggle jacobyToggle;
		public Toggle beaverToggle;
		public Toggle autodoubleToggle;
		public Text daviCount;
		public Button currencyButton;
		public Button createButton;
		public Button daviButton;
		public Text proschet;

		private int rate;
		/// <summary>
		/// Doubling cap shown as "x" + dave; DoubleDavi cycles it from 4 upward.
		/// </summary>
		private int dave = 4;
		/// <summary>
		/// Set by OnEnable and cleared by OnDisable; SetDefaultStates only resets the controls
		/// while it is true.
		/// </summary>
		private bool defaultStatesWasSet;

		private void Start()
		{
			createButton.onClick.AddListener(CreateGame);
			daviButton.onClick.AddListener(DoubleDavi);
			rateInput.onValueChanged.AddListener(SetRate);
		}

		private void OnEnable()
		{
			// Without full registration there are no tabs and no currency choice, and the content
			// is shorter (950 instead of 1035).
			tabsController.gameObject.SetActive(UserDataManager.Instance.FullRegistration);
			if (UserDataManager.Instance.FullRegistration)
			{
				tabsController.tabSelected += OnGameTypeChange;
				contentRect.sizeDelta = new Vector2(contentRect.sizeDelta.x, 1035);
			}
			else
			{
				contentRect.sizeDelta = new Vector2(contentRect.sizeDelta.x, 950);
			}
			currencyToggle.gameObject.SetActive(UserDataManager.Instance.FullRegistration);
			if (UserDataManager.Instance == null) return;
			if (PlayerPrefs.HasKey("sb_currency"))
			{
				// Saved values are applied only when the currency toggle is active, which follows
				// FullRegistration; the text is recalculated either way.
				if (currencyToggle.gameObject.activeInHierarchy)
				{
					currencyToggle.SelectedCurrency = PlayerPrefs.GetInt("sb_currency");
					privateGameToggle.isOn = PlayerPrefs.GetString("sb_private") == "True";
					doublingToggle.isOn = PlayerPrefs.GetString("sb_doubling") == "True";
					dave = PlayerPrefs.GetInt("sb_davi");
					daviCount.text = "x" + dave;
					jacobyToggle.isOn = PlayerPrefs.GetString("sb_yakoby") == "True";
					beaverToggle.isOn = PlayerPrefs.GetString("sb_beaver") == "True";
					autodoubleToggle.isOn = PlayerPrefs.GetString("sb_autodoubling") == "True";
				}
				SetProschet();
				defaultStatesWasSet = true;
			}
			else
			{
				// With nothing saved, the currency follows the lobby list tab: index 0 gives gold,
				// any other index gives diamonds.
				if (FindObjectOfType<ClubsScreenController>().gamesList.GetComponent<GamesLobbyList>().tabsController.selectedIndex == 0)
				{
					currencyToggle.SelectedCurrency = GameCurrencyCode.GOLD;
				}
				else
				{
					currencyToggle.SelectedCurrency = GameCurrencyCode.DIAMONDS;
				}
				dave = 4;
				daviCount.text = "x" + dave;
				SetProschet();
				defaultStatesWasSet = true;
			}
		}
		
		private void SetProschet()
		{
			// Shows dave × rate × 3; for example dave 4 and rate 10 give 120.
			proschet.text = LocalizationManager.LangDictionary["Calculation"] + "\n" + (dave * this.rate * 3);
		}

		private void Update()
		{
			// Checked every frame, so the button tracks the rate that SetRate parses.
			createButton.interactable = rate > 0;
		}

		private void OnDisable()
		{
			// OnEnable subscribes again.
			tabsController.tabSelected -= OnGameTypeChange;
			currencyButton.interactable = true;
			defaultStatesWasSet = false;
			rateInput.text = "";
			rate = 0;
		}

		private void OnDestroy()
		{
			if (createButton != null)
			{
				createButton.onClick.RemoveAllListeners();
			}
		}

		/// <summary>
		/// Resets dave and the three rule toggles only after OnEnable has run; the text is
		/// refreshed in every case.
		/// </summary>
		public void SetDefaultStates()
		{
			if (defaultStatesWasSet)
			{
				dave = 4;
				daviCount.text = "x" + dave;
				jacobyToggle.isOn = false;
				beaverToggle.isOn = false;
				autodoubleToggle.isOn = false;
			}
			SetProschet();
			
		}

		private void DoubleDavi()
		{
			// Steps 4 → 8 → 16 → 32 → 64, then wraps back to 4.
			dave = dave < 64 ? dave * 2 : 4;
			daviCount.text = "x" + dave;
			SetProschet();
		}

		private void SetRate(string value)
		{
			rate = 0;
			// Empty or non-numeric input leaves rate at 0, which keeps the create button disabled.
			int.TryParse(rateInput.text, out rate);
			SetProschet();
		}

		public void CreateGame()
		{
			if (rate == 0) return;
			// Only tab 1 settings are written, under the same "sb_" keys that OnEnable reads back.
			if (tabsController.selectedIndex == 1)
			{
				PlayerPrefs.SetInt("sb_currency", currencyToggle.SelectedCurrency);
				PlayerPrefs.SetString("sb_private", privateGameToggle.isOn.ToString());
				PlayerPrefs.SetString("sb_doubling", doublingToggle.isOn.ToString());
				PlayerPrefs.SetInt("sb_davi", dave);
				PlayerPrefs.SetString("sb_yakoby", jacobyToggle.isOn.ToString());
				PlayerPrefs.SetString("sb_beaver", beaverToggle.isOn.ToString());
				PlayerPrefs.SetString("sb_autodoubling", autodoubleToggle.isOn.ToString());  
			}

			var doublingEnabled = doublingToggle.isOn;
			// Tab 0 means no match (0 points); otherwise the slider value is the match length.
			var matchPoints = tabsController.selectedIndex == 0 ? 0 : pointsSlider.Value;
			GameUtil.SetSBMatchPoints(matchPoints);

			Debug.Log("Игра создана до " + matchPoints + " очков");
			
			var davi = dave;
			// Match games always send 64 as the doubling cap, whatever dave holds.
			if (matchPoints != 0)
			{
				davi = 64;
			} 

			// Diamonds are sent only with full registration; every other case falls back to gold.
			var currency = currencyToggle.SelectedCurrency == GameCurrencyCode.DIAMONDS && UserDataManager.Instance.FullRegistration ? GameCurrencyCode.DIAMONDS : GameCurrencyCode.GOLD;
			
			// Without doubling the cap is 1 and the Jacoby, beaver and autodouble flags are all
			// forced false.
			FindObjectOfType<ShortBackgammonLobbyMessageHandler>().CreateGame(rate,
				doublingEnabled ? davi : 1,
				privateGameToggle.isOn, currency, 
				doublingEnabled && jacobyToggle.isOn, doublingEnabled && beaverToggle.isOn, doublingEnabled && autodoubleToggle.isOn, matchPoints);
			Hide();
		}

		private void OnGameTypeChange(int type)
		{
			// Case 0 shows the rule and doubling controls; case 1 forces diamonds, locks the
			// currency button and shows the match points slider instead.
			switch (type)
			{
				case 0:
					toggles2.SetActive(doublingToggle.isOn);
					currencyButton.interactable = true;
					matchPointsContainer.SetActive(false);
					currencyToggle.gameObject.SetActive(true);
					jacobyToggle.gameObject.SetActive(true);
					beaverToggle.gameObject.SetActive(true);
					autodoubleToggle.gameObject.SetActive(true);
					daviButton.gameObject.SetActive(true);
					proschet.gameObject.SetActive(true);
					break;
				case 1:
					currencyToggle.SelectedCurrency = GameCurrencyCode.DIAMONDS;
					currencyButton.interactable = false;
					matchPointsContainer.SetActive(true);
					toggles2.SetActive(true);
					daviButton.gameObject.SetActive(false);
					jacobyToggle.gameObject.SetActive(false);
					beaverToggle.gameObject.SetActive(false);
					autodoubleToggle.gameObject.SetActive(false);
					proschet.gameObject.SetActive(false);
					break;
			}
		}
		/// <summary>
		/// In tab 0 the extra toggles follow the doubling toggle; tab 1 shows them regardless.
		/// </summary>
		public void OnDoublingToggleChange(bool isOn)
		{
			var type = tabsController.selectedIndex;
			if (type == 0)
			{
				toggles2.SetActive(isOn);
			}
		}
	}
}
