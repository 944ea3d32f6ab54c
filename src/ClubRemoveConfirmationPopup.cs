using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks the user to type the club's id before the club is deleted.
/// </summary>
public class ClubRemoveConfirmationPopup : PopupComponent
{
    [SerializeField] private InputField clubIdInput;
    [SerializeField] private Button confirmButton;

    private long clubId;
    private Action onConfirmed;

    private void Start()
    {
        confirmButton.onClick.AddListener(Confirm);
    }

    public void ShowDialog(long clubId, Action onConfirmed)
    {
        this.clubId = clubId;
        this.onConfirmed = onConfirmed;
        clubIdInput.text = "";
        Show();
    }

    private void Confirm()
    {
        if (clubIdInput.text != clubId.ToString())
        {
            return;
        }
        Hide();
        onConfirmed();
    }
}
