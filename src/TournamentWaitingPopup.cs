using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Last reminder before a tournament or its next tour: the tournament name and the time left until
/// the start.
/// </summary>
public class TournamentWaitingPopup : PopupComponent
{
	[SerializeField]
	private Text tournamentNameText;
	[SerializeField]
	private Text timerText;

	private DateTime startTime;

	/// <summary>
	/// tsStart is the server's start time in Unix milliseconds.
	/// </summary>
	public void ShowWaitingPopup(long tsStart, string tournamentName)
	{
		startTime = TournamentUtilit.ConvertUnixTime(tsStart + CurrentMillis.TimeDifferencesWithServer);
		tournamentNameText.text = tournamentName;
		UpdateTimer();
		Show();
	}

	private void Update()
	{
		UpdateTimer();
	}

	private void UpdateTimer()
	{
		timerText.text = ((int)(startTime - DateTime.Now).TotalSeconds).GetTimerString();
	}
}
