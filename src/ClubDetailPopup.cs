using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A sub-club's figures, opened from the club's sub-club list: its id, the club's own amount beside
/// the sub-club's, and the sub-club's statistics.
/// </summary>
public class ClubDetailPopup : PopupComponent
{
    [SerializeField] private Text clubIdText;
    [SerializeField] private Text amountText;
    [SerializeField] private Text subclubAmountText;
    [SerializeField] private Button closeButton;

    private void Start()
    {
        closeButton.onClick.AddListener(Hide);
    }

    public void Show(string clubHash, long subclubId, float amount, long subclubAmount)
    {
        clubIdText.text = "ID: " + subclubId;
        amountText.text = amount.ToString("n2");
        subclubAmountText.text = subclubAmount.ToString();
        Show();
    }
}
