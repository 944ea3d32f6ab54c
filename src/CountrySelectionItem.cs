/*
 * Shows a country name in a clickable list entry, and a click hands the entry to the nearest
 * CountrySelectionList above it through SelectCountry.
 */
using UnityEngine;
using UnityEngine.UI;

public class CountrySelectionItem : MonoBehaviour
{
    [SerializeField] private Text nameText;

    public string CountryName
    {
        get { return nameText.text; }
        set { nameText.text = value; }
    }

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(Clicked);
    }

    private void Clicked()
    {
        GetComponentInParent<CountrySelectionList>().SelectCountry(this);
    }
}
