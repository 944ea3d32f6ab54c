/*
 * Opens the Russian privacy policy PDF when that is the current language, otherwise the English
 * one; this needs a Button on the same object.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrivacyPolicyButton : MonoBehaviour
{
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(Click);
    }

    private void Click()
    {
        if (LocalizationManager.language == Languages.Russian)
            Application.OpenURL("https://policy-host.example/PrivacyPolicy.pdf");
        else
            Application.OpenURL("https://policy-host.example/PrivacyPolicyEng.pdf");
    }
}
