/*
 * Fills the popup's texts from ShowPopup and keeps its callback until the next call. The confirm
 * button hides the popup and then runs that callback; the close button only hides it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks to confirm a tournament entry or rebuy, showing its cost in diamonds (none when free).
/// </summary>
public class TournamentRegistrationPopup : PopupComponent
{
    [SerializeField] private Text headerText;
    [SerializeField] private Text messageText;
    [SerializeField] private Text amountText;
    [SerializeField] private Button confirmButton;
    [SerializeField] private Button closeButton;

    private Action confirmAction;

    private void Start()
    {
        // Hide comes first, so a callback that calls ShowPopup again leaves the popup shown.
        confirmButton.onClick.AddListener(() => { Hide(); confirmAction?.Invoke(); });
        closeButton.onClick.AddListener(Hide);
    }

    public void ShowPopup(string header, string message, int amount, Action onConfirm)
    {
        headerText.text = header;
        messageText.text = message;
        amountText.text = amount.ToString();
        // The cost shows only above zero; an amount of 0 or less hides it.
        amountText.gameObject.SetActive(amount > 0);
        // This replaces any earlier callback, and a null one makes confirm only close the popup.
        confirmAction = onConfirm;
        Show();
    }
}
