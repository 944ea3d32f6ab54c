using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Switches a new game's currency between gold and diamonds (GameCurrencyCode) with its button, and
/// shows the one selected.
/// </summary>
public class CurrencyToggle : MonoBehaviour
{
    [SerializeField] private Button button;
    [SerializeField] private GameObject goldImage;
    [SerializeField] private GameObject diamondImage;

    private int selectedCurrency = GameCurrencyCode.GOLD;

    public int SelectedCurrency
    {
        get { return selectedCurrency; }
        set
        {
            selectedCurrency = value;
            goldImage.SetActive(value == GameCurrencyCode.GOLD);
            diamondImage.SetActive(value == GameCurrencyCode.DIAMONDS);
        }
    }

    private void Start()
    {
        SelectedCurrency = selectedCurrency;
        button.onClick.AddListener(() => SelectedCurrency = selectedCurrency == GameCurrencyCode.GOLD ? GameCurrencyCode.DIAMONDS : GameCurrencyCode.GOLD);
    }
}
