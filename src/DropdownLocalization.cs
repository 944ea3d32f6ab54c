/*
 * Replaces each option label of the Dropdown on this object with the localized string whose key
 * sits at the same index in stringNames.
 */
using UnityEngine;
using UnityEngine.UI;

public class DropdownLocalization : MonoBehaviour
{
    public string[] stringNames;

    private void Start()
    {
        SetLocalization();
    }

    public void SetLocalization()
    {
        Dropdown dd = GetComponent<Dropdown>();
        for (int i = 0; i < dd.options.Count; i++)
        {
            // Options past the end of stringNames keep their current text, and a key missing from
            // the dictionary throws when it is looked up.
            if (stringNames.Length > i)
                dd.options[i].text = LocalizationManager.LangDictionary[stringNames[i]];
        }
        // Updates the caption, which otherwise keeps showing the old text of the selected option.
        dd.RefreshShownValue();
    }
}
