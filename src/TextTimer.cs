/*
 * Countdown display that writes the seconds left into a Text, drains a filled Image from 1 to 0,
 * and calls an expiry callback when time runs out. Time left is Countdown minus the time passed on
 * Unity's Time.time clock since startTime, so callers must pass a start value taken from that
 * clock. The fullest StartTimer overload picks up the Text and Image from a given object and sets
 * colour and sound. Every overload ends in the two-argument form, which activates the object and
 * lets Update refresh the display each frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class TextTimer : MonoBehaviour {
	/// <summary>
	/// Semi-transparent black is used for normal timers; the red colour is used when redTimer is
	/// passed.
	/// </summary>
	static readonly Color blackColor = new Color(0, 0, 0, 0.5f);
	static readonly Color redColor = new Color(1, 0, 0, 0.65f);

	[Header("Countdown time in seconds")]
	public float Countdown = 5;
	[Header("Reference to a Text component for visualizing the countdown")]
	public Text Text;
	[Header("Reference to a Text component for visualizing the countdown")]
	public Image FilledImage;
	
	public Action TimerHasExpired;

    public string timerTextFormat;
    public string timerTextLocalization;

    private bool sound;
    private bool almostEndSoundActivated;
    private bool wasVibrate;

	protected bool isTimerRunning;
	private double startTime;

    /// <summary>
    /// Elapsed time is measured against Time.time, so startTime must be on that same clock.
    /// </summary>
    private double OriginTime
    {
        get
        {
            return Time.time;
        }
    }

    public double CountdownLeft
    {
        get
        {
            // For example, Countdown 30, startTime 100 and Time.time 112 give 18 seconds left. The
            // value goes negative after expiry.
            double currentTime = OriginTime - startTime;
            return this.Countdown - currentTime;
        }
    }

    public void StartTimer(GameObject timerGo, double startTime, float countdown, Action expiredAction, bool sound = false, bool redTimer = false)
	{
        // The Text and Image references are replaced with the first matching components found
        // under timerGo.
        FilledImage = timerGo.GetComponentInChildren<Image>();

		if(redTimer)
			FilledImage.color = redColor;
		else
			FilledImage.color = blackColor;

        if (sound)
        {
            if (redTimer && !wasVibrate)
            {
                wasVibrate = true;
            }
        }

        Text = timerGo.GetComponentInChildren<Text>();

        Countdown = countdown;
        StartTimer(startTime, expiredAction);
        // sound is set after the inner StartTimer call, which only draws the first frame and does
        // not read it.
        this.sound = sound;
        almostEndSoundActivated = false;
    }

	public void StartTimer(float countdown, double startTime, Action expiredAction)
	{
		this.Countdown = countdown;
		StartTimer (startTime, expiredAction);
	}

    public void StartTimer(double startTime, Action expiredAction)
    {
		gameObject.SetActive (true);
        
        TimerHasExpired = expiredAction;
        this.startTime = startTime;
        this.isTimerRunning = true;
        almostEndSoundActivated = false;

        var currentTime = OriginTime - startTime;
        var countdownLeft = this.Countdown - currentTime;
        var timeString = "";

        // An empty format passes truncated whole seconds to GetTimerString. Otherwise the format
        // gets the seconds rounded by "n0", so 4.6 seconds shows as 4 in the first case and 5 in
        // the second.
        if (timerTextFormat == "")
            timeString = ((int)countdownLeft).GetTimerString();
        else
        {
            if (!string.IsNullOrEmpty(timerTextLocalization))
            {
                // When a localization key is set, the format is rebuilt from the localized text
                // plus "({0})" on every start, and Update then reuses that stored format.
                timerTextFormat = LocalizationManager.LangDictionary[timerTextLocalization] + "({0})";
            }
            timeString = string.Format(timerTextFormat, countdownLeft.ToString("n0"));
        }

        if (Text.text != timeString)
            Text.text = timeString;

        if (FilledImage != null)
        {
            // The fill starts full here, and Update sets the real fraction on the next frame.
            FilledImage.fillAmount = 1;
            FilledImage.gameObject.SetActive(true);
        }
    }

    public void AddTime(float addingTime)
    {
        // This raises the total rather than moving startTime, so the time left grows by addingTime
        // and the fill fraction is recalculated. For example, 10 s left of 30 plus 10 s becomes 20
        // s of 40, a fill of 0.5.
        this.Countdown += addingTime;

        // A warning that is already playing is stopped, but almostEndSoundActivated stays true, so
        // the warning does not play again during this run.
        if (sound && almostEndSoundActivated)
        {
            UnityEngine.Object.FindObjectOfType<SoundSheduler>().StopTimerExpireSound();
        }

        // AddTime only reactivates the object and never sets isTimerRunning, so a timer that has
        // already expired stays stopped.
        if (!this.gameObject.activeSelf)
        {
            this.gameObject.SetActive(true);

            if (FilledImage != null)
            {
                FilledImage.gameObject.SetActive(true);
            }
        }
    }

    public void Continue()
    {
        if (!this.gameObject.activeSelf)
        {
            this.gameObject.SetActive(true);

            if (FilledImage != null)
            {
                FilledImage.gameObject.SetActive(true);
            }
        }
    }

    void OnDisable()
    {
        // isTimerRunning is not changed here, so re-enabling the object continues counting from
        // the original startTime.
        if (sound && almostEndSoundActivated)
        {
            UnityEngine.Object.FindObjectOfType<SoundSheduler>().StopTimerExpireSound();
        }

        if (FilledImage != null)
            FilledImage.gameObject.SetActive(false);

        wasVibrate = false;
    }

    public void Update()
	{
		if (!this.isTimerRunning) {
			return;
		}
        
        var currentTime = OriginTime - startTime;
        var countdownLeft = this.Countdown - currentTime;

        var timeString = "";

        if (timerTextFormat == "")
            timeString = ((int)countdownLeft).GetTimerString();
        else
            timeString = string.Format(timerTextFormat, countdownLeft.ToString("n0"));

        if (Text.text != timeString)
            Text.text = timeString;

        // For example, 18 seconds left of 30 gives a fill of 0.6.
        var filledValue = (float)countdownLeft / this.Countdown;

		if (FilledImage != null)
            FilledImage.fillAmount = filledValue;

		// The window between 5 and 6 seconds is checked every frame, so the warning plays on the
		// first frame inside it. A frame that jumps over the whole window plays no warning.
		if (sound && !almostEndSoundActivated && countdownLeft < 6 && countdownLeft > 5)
        {
            almostEndSoundActivated = true;
			var soundSheduler = UnityEngine.Object.FindObjectOfType<SoundSheduler>();
			soundSheduler.PlayOneShotSound("timer-almost-end");
			soundSheduler.PlayTimerExpireSound();
		}

		//Phase end
		if (countdownLeft <= 0) {
			isTimerRunning = false;
			this.Text.text = string.Empty;

			if (this.TimerHasExpired != null)
			{
				// The callback is cleared before it runs, so it fires only once. If the callback
				// starts a new timer, the new callback it sets is not overwritten.
				var expired = this.TimerHasExpired;
				this.TimerHasExpired = null;
				expired();
			}
		}
	}
}
