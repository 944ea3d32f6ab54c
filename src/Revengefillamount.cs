/*
 * Fills an Image from 0 to 1 over a countdown, frame by frame. When the countdown ends it clears
 * the fill, dims the optional button text to half alpha and invokes the expiry callback once.
 * StartTimer resets progress and restores full text alpha, so it can restart a running or finished
 * timer.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Revengefillamount : MonoBehaviour
{
	[SerializeField]
	private Image fillamountImage;

	[SerializeField]
	private Text buttonText;

	private float countdownAmount;

	private float activeTime;

	private bool active;

	private float fillamount;

	public Action expiredAction;

	private void Update()
	{
		if (active)
		{
			activeTime += Time.deltaTime;
			// For example, a 10 s countdown after 2.5 s of frames gives a fill of 0.25.
			fillamount = activeTime / countdownAmount;
			if (fillamount >= 1f)
			{
				if (buttonText != null)
				{
					Color color = buttonText.color;
					color.a = 0.5f;
					buttonText.color = color;
				}
				active = false;
				fillamountImage.fillAmount = 0f;
				if (expiredAction != null)
				{
					expiredAction();
				}
			}
			else
			{
				fillamountImage.fillAmount = fillamount;
			}
		}
	}

	public void StartTimer(float countdown, Action expiredAction = null)
	{
		if (buttonText != null)
		{
			Color color = buttonText.color;
			color.a = 1f;
			buttonText.color = color;
		}
		fillamountImage.fillAmount = 0f;
		activeTime = 0f;
		countdownAmount = countdown;
		this.expiredAction = expiredAction;
		active = true;
	}
}
