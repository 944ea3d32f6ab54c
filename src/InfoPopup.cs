/*
 * A message popup that runs an optional callback and hides itself when OK is pressed, or, if a
 * close delay is set, once that many seconds have passed while it is active.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class InfoPopup : PopupComponent
{
    [SerializeField] private Button okButton;
    [SerializeField] private Text headerText;
    [SerializeField] private Text messageText;

    public Action closeAction;

    private float closeDelay;
    private float openTimer;

    private void Start()
    {
        okButton.onClick.AddListener(OnButton);
    }

    public void ShowDialog(Action onActionClose, float closeDelay = 0)
    {
        this.closeDelay = closeDelay;
        this.closeAction = onActionClose;
        this.gameObject.SetActive(true);
    }

    /// <summary>
    /// A nonzero index moves the popup to that sibling slot; 0 keeps its current place.
    /// </summary>
    public void ShowDialog(string header, string message, Action onCloseAction = null, float closeDelay = 0, int index = 0)
    {
        if (index != 0)
        {
            this.transform.SetSiblingIndex(index);
        }

        this.openTimer = 0f;
        this.closeDelay = closeDelay;
        this.headerText.text = header;
        this.messageText.text = message;
        this.closeAction = onCloseAction;
        this.gameObject.SetActive(true);
    }

    private void OnButton()
    {
        closeAction?.Invoke();
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Clearing on disable keeps a callback or delay from carrying over to the next ShowDialog.
    /// </summary>
    protected virtual void OnDisable()
    {
        this.openTimer = 0f;
        this.closeDelay = 0f;
        this.closeAction = null;
    }

    /// <summary>
    /// With closeDelay 2, the popup closes and runs closeAction on the first frame after about two
    /// seconds; with 0 it stays open until OK is pressed.
    /// </summary>
    private void Update()
    {
        if (closeDelay > 0f)
        {
            this.openTimer += Time.deltaTime;
            if (this.openTimer > this.closeDelay)
            {
                this.OnButton();
            }
        }
    }
}
