/*
 * Keeps one global key-to-text dictionary for the active language. On first use, the static
 * constructor picks the language saved in PlayerPrefs, or Russian when the system language is
 * Russian and English otherwise. It then fills the dictionary from an XML resource named after
 * that language.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
public static class LocalizationManager
{
    public static Dictionary<string, string> LangDictionary;
    public static Languages language;

    static LocalizationManager()
    {
        LangDictionary = new Dictionary<string, string>();
        SetupLanguage(GetLanguage());
    }

    public static Languages GetLanguage()
    {
        if (PlayerPrefs.HasKey("Language") == false)
        {
            return Application.systemLanguage == SystemLanguage.Russian ? Languages.Russian : Languages.English;
        }
        return (Languages)PlayerPrefs.GetInt("Language");
    }

    public static void SetupLanguage(Languages language)
    {
        // The choice is saved even when it came from the system default, so later runs read it
        // from the saved key.
        LocalizationManager.language = language;
        PlayerPrefs.SetInt("Language", (int)language);
        // Only Russian and English load a file; any other value keeps the previous dictionary
        // contents.
        switch (language)
        {
            case Languages.Russian:
                GetLangDictionary("Russian");
                break;
            case Languages.English:
                GetLangDictionary("English");
                break;
        }
    }

    public static void GetLangDictionary(string langFileName)
    {
        // The XML is parsed before the dictionary is cleared, so a load or parse failure leaves
        // the old entries in place.
        TextAsset textAsset = (TextAsset) Resources.Load(langFileName);
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.LoadXml(textAsset.text);
        XmlNodeList langList = doc.GetElementsByTagName("object");
        LangDictionary.Clear();
        foreach (XmlNode node in langList)
        {
            // Each object element's name attribute becomes the key and its inner text the value; a
            // repeated name makes Add throw.
            LangDictionary.Add(node.Attributes["name"].Value, node.InnerText);
        }
    }
}
