using UnityEngine;

public class CurrencyImage : MonoBehaviour
{
    public GameObject diamondImage;
    public GameObject goldImage;

    void OnEnable()
    {
        int currency = GameUtil.GetLastGameCurrency();
        SetCurrency(currency);
    }

    public void SetCurrency(int currencyCode)
    {
        // Code 1 shows diamonds and 2 shows gold. Any other code hides both icons.
        diamondImage.SetActive(currencyCode == 1);
        goldImage.SetActive(currencyCode == 2);
    }
}
