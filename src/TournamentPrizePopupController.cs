using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tells the player the place and prize won in a tournament.
/// </summary>
public class TournamentPrizePopupController : PopupComponent
{
    [SerializeField] private Text tournamentNameText;
    [SerializeField] private Text placeText;
    [SerializeField] private Text prizeText;
    [SerializeField] private Button okButton;

    private void Start()
    {
        okButton.onClick.AddListener(Hide);
    }

    public void ShowPopup(WinMessageData data)
    {
        tournamentNameText.text = data.content.tournamentName;
        placeText.text = data.content.placeNumber.ToString();
        prizeText.text = data.content.amountPrize.Amount();
        Show();
    }
}
