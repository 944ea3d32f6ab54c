/*
 * A popup that shows a message and, when closeDelay is above 0, hides itself after that many
 * seconds, invoking closeAction first. A delay of 0 or less keeps it open until something else
 * disables it. OnDisable clears the timer, delay and action, so each ShowDialog starts fresh.
 */
using UnityEngine;
using UnityEngine.UI;

using System;

public class WaitingPopup : MonoBehaviour
{
    public Action closeAction;
    public Text messageText;

    private float closeDelay;
    private float openTimer;

    public void ShowDialog(string message, Action closeAction, float closeDelay)
    {
        messageText.text = message;
        this.closeAction = closeAction;
        this.closeDelay = closeDelay;
        // Resets the timer so a popup that is already open starts counting again.
        openTimer = 0;

        gameObject.SetActive(true);
    }

    protected virtual void OnDisable()
    {
        openTimer = 0;
        closeDelay = 0;
        closeAction = null;
    }

    /// <summary>
    /// Counts scaled Time.deltaTime, so a delay of 2 closes on the first frame after 2 scaled
    /// seconds. The action runs before deactivation, and OnDisable then clears it.
    /// </summary>
    private void Update()
    {
        if (closeDelay > 0)
        {
            openTimer += Time.deltaTime;
            if (openTimer > closeDelay)
            {
                if (closeAction != null)
                {
                    closeAction();
                }
                gameObject.SetActive(false);
            }
        }
    }
}
