using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Message popup of the HighLow screen. It closes on OK, or by itself after closeDelay seconds when
/// that is above 0, and then runs the close action.
/// </summary>
public class HighLowInfoPopup : Popup
{
    [SerializeField]
    Button okButton;
    [SerializeField]
    Text headerText;
    [SerializeField]
    Text messageText;

    Action closeAction;
    float closeDelay;
    float openTimer;

    void Start()
    {
        okButton.onClick.AddListener(OnButton);
    }

    public void ShowDialog(string header, string message, float closeDelay = 0, Action onCloseAction = null)
    {
        headerText.text = header;
        messageText.text = message;
        this.closeDelay = closeDelay;
        closeAction = onCloseAction;
        openTimer = 0f;
        Show();
    }

    void OnButton()
    {
        // Cleared first, so the action runs once even while the hide animation plays.
        Action action = closeAction;
        closeAction = null;
        closeDelay = 0f;
        Hide();
        if (action != null)
        {
            action();
        }
    }

    void Update()
    {
        if (closeDelay > 0f)
        {
            openTimer += Time.deltaTime;
            if (openTimer > closeDelay)
            {
                OnButton();
            }
        }
    }
}
