/*
 * Extends ConfirmDialog with an optional redouble button and a fill-style countdown for doubling
 * offers. ShowDialog sets up the redouble button and, under newDesign, resizes the yes and no
 * buttons for a layout with or without it. It then starts the fill timer and defers to the base
 * dialog for texts, callbacks and the text timer. The timer overrides add 75 to the content height
 * when redouble is available.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DoublingConfirmDialog : ConfirmDialog
{
    [SerializeField]
    private Button redoubleButton;
    private Action redoubleAction; 
    private Action onDeclineAction;
    private bool redoubleAvailable;
    [SerializeField]
    private TimerFillamount timerFillamount;

    [SerializeField]
    private RectTransform noButtonRect;
    [SerializeField]
    private RectTransform yesButtonRect;
    public bool newDesign;

    public void ShowDialog(string header, string message, Action onConfirmAction, Action onDeclineAction, float autoDeclineDelay = 0, bool redoubleAvailable = false, Action redoubleAction = null)
    {
        // This is stored first because base.ShowDialog calls the overridden timer methods, which
        // read it to choose the height.
        this.redoubleAvailable = redoubleAvailable;
        this.redoubleAction = redoubleAction;
        redoubleButton.gameObject.SetActive(redoubleAvailable);
        // Removing the listener before adding it keeps a single listener, even though ShowDialog
        // runs again for every offer.
        redoubleButton.onClick.RemoveListener(RedoubleButtonAction);
        redoubleButton.onClick.AddListener(RedoubleButtonAction);

        // With redouble, both buttons become 350 wide at x -320 and x 320. Without it, they become
        // 435 wide at x -250 and x 250. Their y positions are kept.
        if (newDesign && redoubleAvailable)
        {
            noButtonRect.sizeDelta = new Vector2(350f, 140f);
            yesButtonRect.sizeDelta = new Vector2(350f, 140f);
            noButtonRect.localPosition = new Vector3(-320f, noButtonRect.localPosition.y);
            yesButtonRect.localPosition = new Vector3(320f, yesButtonRect.localPosition.y);
        }
        if (newDesign && !redoubleAvailable)
        {
            noButtonRect.sizeDelta = new Vector2(435f, 140f);
            yesButtonRect.sizeDelta = new Vector2(435f, 140f);
            noButtonRect.localPosition = new Vector3(-250f, noButtonRect.localPosition.y);
            yesButtonRect.localPosition = new Vector3(250f, yesButtonRect.localPosition.y);
        }

        this.onDeclineAction = onConfirmAction;
        if (timerFillamount != null)
        {
            // The extra action deactivates the dialog, and the base OnDisable then hides the text
            // timer and clears the stored callbacks.
            timerFillamount.expiredActionAdditional = () => { gameObject.SetActive(false); };
            timerFillamount.StartTimer(autoDeclineDelay, Time.time, onDeclineAction, autoDeclineDelay);
        }
        base.ShowDialog(header, message, onConfirmAction, onDeclineAction, autoDeclineDelay);
    }

    private void RedoubleButtonAction()
    {
        // With no redouble action, the click does nothing and the dialog stays open.
        if (redoubleAction != null)
        {
            redoubleAction();
            Hide();
        }
    }

    protected override void DisableTimer()
    {
        timer.gameObject.SetActive(false);
        if (contentRect != null)
        {
            // Example: a contentWithoutTimerHeight of 420 becomes 495 when redouble is available;
            // with the timer, 500 becomes 575.
            contentRect.sizeDelta = new Vector2(contentRect.sizeDelta.x, redoubleAvailable ? contentWithoutTimerHeight + 75f : contentWithoutTimerHeight);
        }
    }

    protected override void EnableTimer(float countdown)
    {
        timer.StartTimer(countdown, Time.time, OnDeclineButton);
        if (contentRect != null)
        {
            contentRect.sizeDelta = new Vector2(contentRect.sizeDelta.x, redoubleAvailable ? contentWithTimerHeight + 75f : contentWithTimerHeight);
        }
    }
}
