using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The list of countries of the phone formats; the chosen name is shown and reported.
/// </summary>
public class CountrySelectionList : MonoBehaviour
{
    public Action<string> countrySelected;

    [SerializeField] private CountrySelectionItem itemPrefab;
    [SerializeField] private Transform content;
    [SerializeField] private Text selectedCountryText;

    private List<CountrySelectionItem> items = new List<CountrySelectionItem>();

    public void Clear()
    {
        foreach (var item in items)
        {
            Destroy(item.gameObject);
        }
        items.Clear();
    }

    public void AddItem(string countryName)
    {
        CountrySelectionItem item = Instantiate(itemPrefab, content);
        item.name = countryName;
        item.CountryName = countryName;
        item.gameObject.SetActive(true);
        items.Add(item);
    }

    /// <summary>
    /// Shows the first country, the one whose format the login screen sets by default.
    /// </summary>
    public void SetupLanguageName()
    {
        selectedCountryText.text = items.Count > 0 ? items[0].CountryName : "";
    }

    public void SelectCountry(CountrySelectionItem item)
    {
        selectedCountryText.text = item.CountryName;
        if (countrySelected != null)
        {
            countrySelected(item.CountryName);
        }
    }
}
