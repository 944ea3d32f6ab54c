/*
 * Counts down in whole seconds against the system clock. StartTimer stores an absolute end time,
 * and Update each frame writes the remaining seconds to Text and the remaining fraction to
 * FilledImage, then calls the expiry action once when the time reaches zero. AddTime extends a
 * running countdown, and Continue reactivates a hidden timer without changing its end time.
 * OnDisable stops the warning sound and hides the fill image. With sound enabled, a warning plays
 * once when fewer than 6 seconds remain.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ClientTextTimer : MonoBehaviour
{
    [Header("Countdown time in seconds")]
    public float Countdown = 5f;

    public System.Action TimerHasExpired;

    public string timerTextFormat = "{0}";

    private bool isTimerRunning;
    private long endTime;
    [Header("Reference to a Text component for visualizing the countdown")]
    public Text Text;
    [Header("Reference to a Text component for visualizing the countdown")]
    public Image FilledImage;
    bool sound;
    bool almostEndSoundActivated;

    public void StartTimer(GameObject timerGo, int countdown, Action expiredAction, bool sound = false)
    {
        // GetComponentInChildren also searches timerGo itself. The sound flags are set after the
        // base overload has run.
        FilledImage = timerGo.GetComponentInChildren<Image>();
        Text = timerGo.GetComponentInChildren<Text>();
        StartTimer(countdown, expiredAction);
        this.sound = sound;
        almostEndSoundActivated = false;
    }

    public void StartTimer(int countdown, Action expiredAction)
    {
        // The end time is the current clock in seconds plus the countdown, truncated to a long.
        // For example, a clock reading of 100.7 plus 30 gives 130.
        endTime = (long)(TimeSpan.FromTicks(DateTime.Now.Ticks).TotalSeconds + countdown);
        Countdown = countdown;

        gameObject.SetActive(true);
        this.TimerHasExpired = expiredAction;
        this.isTimerRunning = true;
        string time = "";
        // An empty format uses GetTimerString. Any other format receives the count formatted with
        // "n0".
        if (timerTextFormat == "")
        {
            time = countdown.GetTimerString();
        }
        else
        {
            time = string.Format(timerTextFormat, countdown.ToString("n0"));
        }
        if (Text.text != time)
        {
            Text.text = time;
        }
        if (FilledImage != null)
        {
            FilledImage.fillAmount = 1;
            FilledImage.gameObject.SetActive(true);
        }
    }

    public void AddTime(float addingTime)
    {
        // The end moves later by the added time, and Countdown, the fill denominator, grows with it.
        endTime += (long)addingTime;
        Countdown += addingTime;
        if (sound && almostEndSoundActivated)
        {
            GameObject.FindObjectOfType<SoundSheduler>().StopTimerExpireSound();
        }

        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
            if (FilledImage != null)
            {
                FilledImage.gameObject.SetActive(true);
            }
        }
    }

    public void Continue()
    {

        // The end time is left unchanged, so time that passed while the object was hidden still
        // counts.
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
            if (FilledImage != null)
            {
                FilledImage.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// isTimerRunning is not cleared here, so the countdown resumes when the object is enabled
    /// again.
    /// </summary>
    void OnDisable()
    {
        if (sound && almostEndSoundActivated)
        {
            GameObject.FindObjectOfType<SoundSheduler>().StopTimerExpireSound();
        }

        if (FilledImage != null)
        {
            FilledImage.gameObject.SetActive(false);
        }
    }

    public void Update()
    {
        if (!this.isTimerRunning)
        {
            return;
        }

        // The remaining time is fractional and can be negative on the frame it expires.
        double totalSeconds = endTime - TimeSpan.FromTicks(DateTime.Now.Ticks).TotalSeconds;
        string text = "";
        if (timerTextFormat == "")
        {
            text = ((int)totalSeconds).GetTimerString();
        }
        else
        {
            // "n0" rounds, so 4.6 s shows as 5, while the int cast in the other branch shows 4.
            text = string.Format(timerTextFormat, totalSeconds.ToString("n0"));
        }
        if (Text.text != text)
        {
            this.Text.text = text;
        }
        // Fill ratio against Countdown, the count passed to StartTimer plus any added time; e.g. 3 s
        // left of 5 gives 0.6.
        float amount = (float)totalSeconds / Countdown;
        if (FilledImage != null)
        {
            FilledImage.fillAmount = amount;
        }

        // Fires on the first frame below 6 s and not again until the next StartTimer.
        if (sound && !almostEndSoundActivated && (totalSeconds < 6))
        {
            almostEndSoundActivated = true;
            SoundSheduler soundSheduler = GameObject.FindObjectOfType<SoundSheduler>();
            soundSheduler.PlayOneShotSound("timer-almost-end");
            soundSheduler.PlayTimerExpireSound();
        }

        if (totalSeconds > 0)
        {
            return;
        }
                
        // Reaching zero stops updates and blanks the text.
        isTimerRunning = false;
        this.Text.text = string.Empty;

        if (TimerHasExpired != null)
        {
            // Cleared before the call so an expiry handler can start a new timer with its own
            // callback.
            var expired = TimerHasExpired;
            TimerHasExpired = null;
            expired();
        }
    }
}
