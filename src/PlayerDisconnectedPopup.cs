/*
 * Shows the disconnected-player dialog in one of two layouts chosen by newDesign. The old layout
 * passes everything, including the name, to its own timer and returns. The new layout starts its
 * timer and fills the avatar, the name and a localized ID label.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PlayerDisconnectedPopup : MonoBehaviour
{
	public bool newDesign;

	[SerializeField]
	private AvatarLoader avatarLoader;

	[SerializeField]
	private Text playerName;

	[SerializeField]
	private Text idText;

	public TimerFillamount timerNew;

	public PlayerDisconnectedTimer timerOld;

	public void ShowDialog(string playerName, string avatar, long playerId, float timerCurrentAmount, float currentTime, Action expiredAction, float fullTimerAmount = 0f)
	{
		if (!newDesign)
		{
			timerOld.StartTimer(timerCurrentAmount, playerName, currentTime, expiredAction);
			return;
		}
		// Passing a fullTimerAmount of 0 keeps the timer's current full amount, because
		// TimerFillamount.StartTimer only overwrites it when the value is non-zero.
		timerNew.StartTimer(timerCurrentAmount, currentTime, expiredAction, fullTimerAmount);
		avatarLoader.LoadAvatar(avatar);
		this.playerName.text = playerName;
		idText.text = LocalizationManager.LangDictionary["TopMenu.ParticipantID"] + playerId;
	}
}
