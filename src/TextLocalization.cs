using UnityEngine;
using UnityEngine.UI;

public class TextLocalization : MonoBehaviour
{
    public string stringName;

    /// <summary>
    /// Writes the localized string for stringName into this object's Text; without a Text component
    /// it does nothing.
    /// </summary>
    public void SetLocalization()
    {
        Text text = GetComponent<Text>();
        if (text != null)
        {
            text.text = LocalizationManager.LangDictionary[stringName];
        }
    }

    private void Start()
    {
        SetLocalization();
    }
}
