/*
 * Fills one lobby row from an SBLobbyGame: the initiator, the opponent if one has joined, the
 * currency, the starting rate, the doubling and rule markers, and the match score. Many serialized
 * references are null-checked, so the same component works with prefabs that omit those parts.
 * Setup stores the game and a callback, and clicking the row's Button hands that same game back
 * through the callback. Setup has to run before the row is clicked, because JoinGame relies on
 * what it stores.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ShortBackgammon
{
	public class ShortBackgammonListItem : MonoBehaviour
	{
		[SerializeField]
		private AvatarLoader avatarLoader;
		[SerializeField]
		private Text initiatorName;
		[SerializeField]
		private Text initiatorID;
		[SerializeField]
		private Text clubIdText;
		[SerializeField]
		private Text initiatorBankText;
		[SerializeField]
		private AvatarLoader opponentAvatarLoader;
		[SerializeField]
		private Text opponentName;
		[SerializeField]
		private Text opponentID;
		[SerializeField]
		private Text opponentClubIdText;
		[SerializeField]
		private Text opponentBankText;
		[SerializeField]
		private Text startRate;
		[SerializeField]
		private GameObject diamondImage;
		[SerializeField]
		private GameObject goldImage;
		[SerializeField]
		private GameObject diamondImageBottom;
		[SerializeField]
		private GameObject goldImageBottom;
		[SerializeField]
		private GameObject blockImage;
		[SerializeField]
		private GameObject doublingContainer;
		[SerializeField]
		private GameObject jacoby;
		[SerializeField]
		private GameObject beaver;
		[SerializeField]
		private GameObject autodouble;
		[SerializeField]
		private RectTransform playButton;
		[SerializeField]
		private GameObject matches;
		[SerializeField]
		private GameObject englishMatches;
		[SerializeField]
		private GameObject russianMatches;
		[SerializeField]
		private Text matchPoints;
		[SerializeField]
		private Text matchPoints2;
		[SerializeField]
		private GameObject X2;
		[SerializeField]
		private RectTransform amountRect;
		[SerializeField]
		private Text firstPlayerMatchPoints;
		[SerializeField]
		private Text secondPlayerMatchPoints;

		/// <summary>
		/// Kept by Setup so JoinGame can pass the same game back.
		/// </summary>
		private SBLobbyGame gameData;

		private Action<SBLobbyGame> enterAction;

		private void Start()
		{
			// A row without a Button component never calls JoinGame.
			var button = GetComponent<Button>();
			if (button != null)
			{
				button.onClick.AddListener(JoinGame);
			}
		}

		public void Setup(SBLobbyGame game, Action<SBLobbyGame> enterAction)
		{
			gameData = game;
			var initiator = game.GetInitiatorParticipant();
			avatarLoader.LoadAvatar(initiator.avatar);
			blockImage.SetActive(game.privateGame);
			if (doublingContainer != null)
			{
				// Doubling markers appear only when the game's maxRateFactor exceeds 1.
				doublingContainer.SetActive(game.maxRateFactor > 1);
			}

			if (clubIdText != null)
				clubIdText.text = LocalizationManager.LangDictionary["Clubs.ClubID"] + initiator.club_id;
			if (initiatorID != null)
				initiatorID.text = LocalizationManager.LangDictionary["TopMenu.ParticipantID"] + initiator.user_id;
			if (initiatorName != null)
				initiatorName.text = initiator.nickname;
			// The play button is hidden for match games, meaning matchData is present with
			// maxPoints above 0.
			if (playButton != null)
				playButton.gameObject.SetActive(game.matchData == null || game.matchData.maxPoints <= 0);
			if (matches != null)
			{
				if (game.matchData != null && game.matchData.maxPoints > 0)
				{
					matches.SetActive(true);
					if (diamondImageBottom != null)
						diamondImageBottom.SetActive(game.currency == GameCurrencyCode.DIAMONDS);
					if (goldImageBottom != null)
						goldImageBottom.SetActive(game.currency == GameCurrencyCode.GOLD);
				}
				else
				{
					matches.SetActive(false);
				}

				// Sets the points text whenever matchData exists, even with maxPoints 0; languages
				// other than Russian and English hide both variants.
				if (matchPoints != null && game.matchData != null)
				{
					matchPoints.text =
						LocalizationManager.LangDictionary["Popups.ToL"] + " " + game.matchData.maxPoints;
					matchPoints2.text = game.matchData.maxPoints + "";

					russianMatches.SetActive(LocalizationManager.language == Languages.Russian);
					englishMatches.SetActive(LocalizationManager.language == Languages.English);
				}

				if (game.matchData != null && game.matchData.maxPoints > 0 && X2 != null)
					X2.SetActive(game.maxRateFactor > 1);
			}

			// This runs for every game, so X2 ends up visible whenever maxRateFactor exceeds 1,
			// match or not.
			if (X2 != null)
				X2.SetActive(game.maxRateFactor > 1);
			diamondImage.SetActive(game.currency == GameCurrencyCode.DIAMONDS);
			goldImage.SetActive(game.currency == GameCurrencyCode.GOLD);
			if (amountRect != null)
			{
				if (game.matchData != null && game.matchData.maxPoints > 0)
				{
					// Match rows move the amount to y = 45, keep x and z, and show each player's
					// current score.
					var amountPosition = amountRect.localPosition;
					amountRect.localPosition = new Vector3(amountPosition.x, 45, amountPosition.z);
					
					if (firstPlayerMatchPoints != null)
					{
						firstPlayerMatchPoints.gameObject.SetActive(true);
						firstPlayerMatchPoints.text = game.matchData.firstPlayerPoints.ToString();
					}
					
					if(secondPlayerMatchPoints != null)
					{
						secondPlayerMatchPoints.gameObject.SetActive(true);
						secondPlayerMatchPoints.text = game.matchData.secondPlayerPoints.ToString();
					}
				}

			}

			startRate.text = game.startRate + "";
			// The multiplier suffix is added only when matchData is null or maxPoints is exactly
			// 0; for example, startRate 50 with factor 8 shows "50" followed by a colored "/x8".
			if (game.matchData != null && game.matchData.maxPoints == 0 || game.matchData == null)
				startRate.text += "<color=#FCBD00FF>/x" + game.maxRateFactor + "</color>";

			var opponent = game.GetJoinParticipant();
			// With an opponent, that player's details are filled in and the rule icons are left as
			// they were; without one, the icons show the game's rules.
			if (opponent != null)
			{
				opponentAvatarLoader.LoadAvatar(opponent.avatar);
				opponentName.text = opponent.nickname;
				if (opponentClubIdText != null)
					opponentClubIdText.text = LocalizationManager.LangDictionary["Clubs.ClubID"] + opponent.club_id;
				if (opponentID != null)
					opponentID.text = LocalizationManager.LangDictionary["TopMenu.ParticipantID"] + opponent.user_id;
			}
			else
			{
				jacoby.SetActive(game.jacobyRule);
				beaver.SetActive(game.beaverRule);
				autodouble.SetActive(game.autoDoubleRule);
			}

			this.enterAction = enterAction;
		}

		private void JoinGame()
		{
			// The callback runs first, and the tournament data is set to an empty string
			// afterwards.
			enterAction(gameData);
			GameUtil.SetTimerTournamentData("");
		}
	}
}
