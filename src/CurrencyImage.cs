/*
 * Toggles the diamond and gold icons to match a currency code, using the last game's currency each
 * time the object is enabled. Any other code hides both icons.
 */
using UnityEngine;

public class CurrencyImage : MonoBehaviour
{
    public GameObject diamondImage;
    public GameObject goldImage;

    void OnEnable()
    {
        SetCurrency(GameUtil.GetLastGameCurrency());
    }

    public void SetCurrency(int currencyCode)
    {
        diamondImage.SetActive(currencyCode == GameCurrencyCode.DIAMONDS);
        goldImage.SetActive(currencyCode == GameCurrencyCode.GOLD);
    }
}
