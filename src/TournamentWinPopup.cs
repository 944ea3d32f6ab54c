using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Result of a tournament game: the winner, why the loser lost, mars and the match score. There is
/// no money and no revenge; the exit button returns to the menu.
/// </summary>
public class TournamentWinPopup : PopupComponent
{
	[SerializeField]
	Text tournamentNameText;
	[SerializeField]
	Text firstPlayerName;
	[SerializeField]
	Text secondPlayerName;
	[SerializeField]
	Text firstPlayerIdText;
	[SerializeField]
	Text secondPlayerIdText;
	[SerializeField]
	GameObject firstPlayerWinText;
	[SerializeField]
	GameObject secondPlayerWinText;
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
	GameObject marsText;
	[SerializeField]
	Text scoreText;
	[SerializeField]
	Button exitButton;

	void Start()
	{
		exitButton.onClick.AddListener(ExitButtonAction);
	}

	/// <summary>
	/// The three reason flags mark the loser's label, as in PlayerWinPopup.
	/// </summary>
	public void ShowPopup(bool firstPlayerWin, bool localPlayerIsFirst, bool localPlayerInGame, string firstPlayerName, string secondPlayerName, long firstPlayerId, long secondPlayerId, bool gaveUp, bool disconnected, bool timeOut, int lossFactor, MatchData matchData, TournamentData tournamentData)
	{
		if (localPlayerInGame)
		{
			bool localPlayerWin = firstPlayerWin == localPlayerIsFirst;
			FindObjectOfType<SoundSheduler>().PlayOneShotSound(localPlayerWin ? "soundConfetti" : "lose");
		}

		tournamentNameText.text = tournamentData.tournamentName;
		this.firstPlayerName.text = firstPlayerName;
		this.secondPlayerName.text = secondPlayerName;
		firstPlayerIdText.text = "ID : " + firstPlayerId;
		secondPlayerIdText.text = "ID : " + secondPlayerId;

		firstPlayerWinText.SetActive(firstPlayerWin);
		secondPlayerWinText.SetActive(!firstPlayerWin);

		firstPlayerGaveUpText.SetActive(gaveUp && !firstPlayerWin);
		secondPlayerGaveUpText.SetActive(gaveUp && firstPlayerWin);

		firstPlayerDisconnected.SetActive(disconnected && !firstPlayerWin);
		secondPlayerDisconnected.SetActive(disconnected && firstPlayerWin);

		firstPlayerTimeOut.SetActive(timeOut && !firstPlayerWin);
		secondPlayerTimeOut.SetActive(timeOut && firstPlayerWin);

		marsText.SetActive(lossFactor == 2 && matchData.maxPoints == 0);

		// A maxPoints of 0 means a single game, which has no score.
		scoreText.gameObject.SetActive(matchData.maxPoints != 0);
		scoreText.text = matchData.firstPlayerPoints + " : " + matchData.secondPlayerPoints;

		Show();
	}

	void ExitButtonAction()
	{
		SceneManager.LoadScene("menu");
	}
}
