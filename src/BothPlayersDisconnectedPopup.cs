using ShortBackgammon;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Popup for when both players are offline. The left side shows the initiator and the right side
/// shows the opponent.
/// </summary>
public class BothPlayersDisconnectedPopup : MonoBehaviour
{
	[SerializeField] AvatarLoader avatarLoaderLeft, avatarLoaderRight;
	[SerializeField] Text playerNameLeft, playerNameRight, idTextLeft, idTextRight;
	public TimerFillamount timerLeftNew, timerRightNew;

	public void ShowDialog(Participant initiator, Participant opponent, float fullTimerAmount, bool firstPlayerIsMoving, bool secondPlayerIsMoving)
	{
		avatarLoaderLeft.LoadAvatar(initiator.avatar);
		avatarLoaderRight.LoadAvatar(opponent.avatar);
		playerNameLeft.text = initiator.nickname;
		playerNameRight.text = opponent.nickname;
		idTextLeft.text = LocalizationManager.LangDictionary["TopMenu.ParticipantID"] + initiator.user_id;
		idTextRight.text = LocalizationManager.LangDictionary["TopMenu.ParticipantID"] + opponent.user_id;
		// The time bank is in milliseconds. It is floored at zero here, before the adjustments
		// below are applied.
		float currentTimer = initiator.gameTimeBank / 1000f;
		if (currentTimer < 0)
			currentTimer = 0;
		if (firstPlayerIsMoving)
		{
			//Если таймер первого игрока запущен и не закончился, то учитываем разницу между 
			//временем окончания хода и временем дисконекта (или в этом случае -
			// можно записывать сюда даже время получения сообщения о дисконекте)
			//Если был на ходу и выключил время, начинаем считать свое время ПОСЛЕ ухода в офлайн
			if (initiator.moveEndTime > initiator.disconnectTime)
			{
				long delta = initiator.moveEndTime - initiator.disconnectTime; //User spend time before disconnect
				// Example: a moveEndTime of 50000 and a disconnectTime of 45000 give a delta of
				// 5000, which adds 5 seconds.
				currentTimer += delta / 1000f;
			}
			//Если был на ходу и выключил время, начинаем считать свое время ДО ухода в офлайн
			else
			{
				long delta = initiator.disconnectTime - initiator.moveEndTime; //User spend time after disconnect
				currentTimer -= delta / 1000f;
			}
		}
		if (!firstPlayerIsMoving)
		{
			// Shifts the local clock by the server offset so it can be compared with
			// disconnectTime. Example: 100000 - 2000 - 90000 = 8000 ms, so 8 seconds are taken
			// off.
			long delta = CurrentMillis.Millis - CurrentMillis.TimeDifferencesWithServer - initiator.disconnectTime;
			currentTimer -= delta / 1000f;
		}
		// Time.time marks when this countdown starts.
		timerLeftNew.StartTimer(currentTimer, Time.time, null, fullTimerAmount);

		currentTimer = opponent.gameTimeBank / 1000f;
		if (currentTimer < 0)
			currentTimer = 0;
		if (secondPlayerIsMoving)
		{
			//Если таймер второго игрока запущен и не закончился, то учитываем разницу между 
			//временем окончания хода и временем дисконекта (или в этом случае - 
			// можно записывать сюда даже время получения сообщения о дисконекте)
			//Если был на ходу и выключил время, начинаем считать свое время ПОСЛЕ ухода в офлайн
			if (opponent.moveEndTime > opponent.disconnectTime)
			{
				long delta = opponent.moveEndTime - opponent.disconnectTime; //User spend time before disconnect
				currentTimer += delta / 1000f;
			}
			//Если был на ходу и выключил время, начинаем считать свое время ДО ухода в офлайн
			else
			{
				long delta = opponent.disconnectTime - opponent.moveEndTime; //User spend time after disconnect
				currentTimer -= delta / 1000f;
			}
		}
		if (!secondPlayerIsMoving)
		{
			// Same server-time adjustment as for the left player.
			long delta = CurrentMillis.Millis - CurrentMillis.TimeDifferencesWithServer - opponent.disconnectTime;
			currentTimer -= delta / 1000f;
		}

		timerRightNew.StartTimer(currentTimer, Time.time, null, fullTimerAmount);

		// The popup is shown only after both timers have started.
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
