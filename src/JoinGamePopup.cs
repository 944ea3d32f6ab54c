using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tells the user that an unfinished game is waiting and joins it on the button, or by itself once
/// joinDelay has passed when one is given.
/// </summary>
public class JoinGamePopup : PopupComponent
{
    [SerializeField] private Text gameIdText;
    [SerializeField] private Button joinButton;

    private Action joinAction;
    private float joinDelay;
    private float openTimer;

    private void Start()
    {
        joinButton.onClick.AddListener(Join);
    }

    public void ShowDialog(string gameId, Action onJoinAction, float joinDelay = 0)
    {
        gameIdText.text = "ID: " + gameId;
        joinAction = onJoinAction;
        this.joinDelay = joinDelay;
        openTimer = 0f;
        Show();
    }

    private void Join()
    {
        Action action = joinAction;
        joinAction = null;
        joinDelay = 0f;
        Hide();
        action?.Invoke();
    }

    private void Update()
    {
        if (joinDelay > 0f)
        {
            openTimer += Time.deltaTime;
            if (openTimer > joinDelay)
            {
                Join();
            }
        }
    }
}
