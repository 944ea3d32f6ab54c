/*
 * Confirm/decline popup: ShowDialog fills in the texts, stores one callback per button and can
 * start a countdown that declines when it expires. Each callback runs at most once and is then
 * cleared, and OnDisable drops both, so a callback does not carry over to a later showing.
 * Pressing Enter confirms while the component is enabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HighLowConfirmDialog : Popup
{
    public Action confirmAction;
    public Action declineAction;

    [SerializeField]
    Button confirmButton;
    [SerializeField]
    Button declineButton;
    [SerializeField]
    Text headerText;
    [SerializeField]
    Text messageText;
    [SerializeField]
    TextTimer timer;

    void Start()
    {
        confirmButton.onClick.AddListener(OnConfirmButton);
        declineButton.onClick.AddListener(OnDeclineButton);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return))
        {
            OnConfirmButton();
        }
    }

    public void ShowDialog(string header, string message, Action onConfirmAction, Action onDeclineAction = null, float autoDeclineDelay = 0)
    {
        // A positive autoDeclineDelay starts the timer with OnDeclineButton as its callback; zero
        // or less hides the timer. Without a timer reference the delay is ignored.
        if (timer != null)
        {
            if (autoDeclineDelay > 0)
                EnableTimer(autoDeclineDelay);
            else
                DisableTimer();
        }

        headerText.text = header;
        messageText.text = message;
        confirmAction = onConfirmAction;
        declineAction = onDeclineAction;

        Show();
    }

    void DisableTimer()
    {
        timer.gameObject.SetActive(false);
    }

    void EnableTimer(float countdown)
    {
        timer.StartTimer(countdown, Time.time, OnDeclineButton);
    }

    public void OnConfirmButton()
    {
        // The action is cleared after it runs, so a repeated click or Enter only hides the popup.
        if (confirmAction != null)
        {
            confirmAction();
            confirmAction = null;
        }

        Hide();

        if (timer != null)
            DisableTimer();
    }

    public void OnDeclineButton()
    {
        if (declineAction != null)
        {
            declineAction();
            declineAction = null;
        }

        Hide();
    }

    private void OnDisable()
    {
        if (timer != null)
            DisableTimer();

        confirmAction = null;
        declineAction = null;
    }
}
