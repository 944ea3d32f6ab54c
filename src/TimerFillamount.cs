/*
 * Counts a timer down each frame. It shows the remaining fraction on an Image and the rounded
 * seconds as text, then turns the text red and calls both optional expiry callbacks.
 * fullTimerAmount is the divisor for the fill, so it needs a non-zero value from the inspector or
 * from a StartTimer call.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TimerFillamount : MonoBehaviour
{
	[SerializeField]
	private Image animatedImage;

	[SerializeField]
	private Text timerText;

	public float fullTimerAmount;

	public float currentTimerAmount;

	public bool active;

	public Action expiredAction;

	public Action expiredActionAdditional;

	public void StartTimer(float currentTimerAmount, double currentTime, Action expiredAction, float fullTimerAmount = 0f)
	{
		if (fullTimerAmount != 0f)
		{
			this.fullTimerAmount = fullTimerAmount;
		}
		timerText.color = Color.white;
		// This subtracts the time already elapsed since currentTime, a Time.time stamp. A 30 s
		// timer stamped at 100 and started at 104 begins at 26.
		this.currentTimerAmount = currentTimerAmount - (float)(Time.time - currentTime);
		this.expiredAction = expiredAction;
		active = true;
		gameObject.SetActive(true);
	}

	private void Update()
	{
		if (!active)
		{
			return;
		}
		currentTimerAmount -= Time.deltaTime;
		float fillAmount = currentTimerAmount / fullTimerAmount;
		if (fillAmount <= 0f)
		{
			animatedImage.fillAmount = 0f;
			timerText.text = 0.ToString();
			timerText.color = Color.red;
			active = false;
			if (expiredAction != null)
			{
				expiredAction();
			}
			if (expiredActionAdditional != null)
			{
				expiredActionAdditional();
			}
		}
		else
		{
			animatedImage.fillAmount = fillAmount;
			// Convert.ToInt32 rounds to the nearest even integer, so 2.5 shows 2 and 3.5 shows 4.
			timerText.text = Convert.ToInt32(currentTimerAmount).ToString();
		}
	}
}
