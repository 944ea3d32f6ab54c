/*
 * A modal yes/no dialog that stores confirm and decline callbacks, shows a header and message, and
 * can run a countdown that calls OnDeclineButton. ShowDialog fills the dialog and activates it.
 * Each button runs its callback and then deactivates the object. OnDisable then hides the timer
 * and clears both callbacks, so a later show never reuses old ones. Subclasses override
 * EnableTimer and DisableTimer to change the content height.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ConfirmDialog : PopupComponent
{
    public Action confirmAction;
    public Action declineAction;

    [SerializeField]
    private Button confirmButton;
    [SerializeField]
    private Button declineButton;
    [SerializeField]
    private Text headerText;
    [SerializeField]
    private Text messageText;
    [SerializeField]
    protected TextTimer timer;
    [SerializeField]
    protected RectTransform contentRect;

    [SerializeField]
    protected float contentWithTimerHeight = 500;
    [SerializeField]
    protected float contentWithoutTimerHeight = 420;

    private void Start()
    {
        confirmButton.onClick.AddListener(OnConfirmButton);
        declineButton.onClick.AddListener(OnDeclineButton);
    }

    private void Update()
    {
        // Return confirms only while the dialog is active, because Update runs only on an active
        // object.
        if (Input.GetKeyDown(KeyCode.Return))
        {
            OnConfirmButton();
        }
    }

    public void ShowDialog(string header, string message, Action onConfirmAction, Action onDeclineAction = null, float autoDeclineDelay = 0)
    {
        // A non-positive autoDeclineDelay hides the timer. A value such as 10 starts a ten-second
        // countdown and sets the content height to contentWithTimerHeight (500 by default instead
        // of 420).
        if (timer != null)
        {
            if (autoDeclineDelay > 0)
            {
                EnableTimer(autoDeclineDelay);
            }
            else
            {
                DisableTimer();
            }
        }

        headerText.text = header;
        if (messageText != null)
        {
            messageText.text = message;
        }

        confirmAction = onConfirmAction;
        declineAction = onDeclineAction;

        gameObject.SetActive(true);
    }

    protected virtual void DisableTimer()
    {
        timer.gameObject.SetActive(false);
        if (contentRect != null)
        {
            contentRect.sizeDelta = new Vector2(contentRect.sizeDelta.x, contentWithoutTimerHeight);
        }
    }

    protected virtual void EnableTimer(float countdown)
    {
        timer.StartTimer(countdown, Time.time, OnDeclineButton);
        if (contentRect != null)
        {
            contentRect.sizeDelta = new Vector2(contentRect.sizeDelta.x, contentWithTimerHeight);
        }
    }

    public void OnConfirmButton()
    {
        if (confirmAction != null)
        {
            confirmAction();
        }
        // Deactivating runs OnDisable, which clears the callbacks only after the confirm callback
        // has already run.
        gameObject.SetActive(false);

        if (timer != null)
        {
            DisableTimer();
        }
    }

    public void OnDeclineButton()
    {
        if (declineAction != null)
        {
            declineAction();
        }
        gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        if (timer != null)
        {
            DisableTimer();
        }

        confirmAction = null;
        declineAction = null;
    }
}
