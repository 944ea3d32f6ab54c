using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Countdown on the board to the start of a tournament the player goes to after this game. The data
/// is kept under the TimerTournamentData preference, so the next game scene shows the timer again.
/// </summary>
public class TournamentGameTimer : MonoBehaviour
{
	[SerializeField]
	private Text tournamentNameText;
	[SerializeField]
	private Text timerText;

	private DateTime startTime;

	public void StartTimer(TimerTournamentData data)
	{
		GameUtil.SetTimerTournamentData(JsonUtility.ToJson(data));
		startTime = TournamentUtilit.ConvertUnixTime(data.tournamentStart + CurrentMillis.TimeDifferencesWithServer);
		tournamentNameText.text = data.tournamentName;
		gameObject.SetActive(true);
	}

	/// <summary>
	/// At the start the stored data is cleared and the timer hides.
	/// </summary>
	private void Update()
	{
		int secondsLeft = (int)(startTime - DateTime.Now).TotalSeconds;
		if (secondsLeft <= 0)
		{
			GameUtil.SetTimerTournamentData("");
			gameObject.SetActive(false);
			return;
		}
		timerText.text = secondsLeft.GetTimerString();
	}
}
