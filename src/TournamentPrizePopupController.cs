using UnityEngine;
using UnityEngine.SceneManagement;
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
    // Set in a game's scene, where the game's result popups are closed: OK goes back to the menu, as
    // TournamentWinPopup's exit does. In the menu OK only closes the popup.
    [SerializeField] private bool backToMenu;

    private void Start()
    {
        okButton.onClick.AddListener(backToMenu ? (UnityEngine.Events.UnityAction)(() => SceneManager.LoadScene("menu")) : Hide);
    }

    public void ShowPopup(WinMessageData data)
    {
        tournamentNameText.text = data.content.tournamentName;
        placeText.text = data.content.placeNumber.ToString();
        prizeText.text = data.content.amountPrize.Amount();
        Show();
    }
}
