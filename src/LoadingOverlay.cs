/*
 * Shows a message by activating its own object and hides by deactivating it.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingOverlay : MonoBehaviour
{
    [SerializeField] private Text messageText;

    public void Show(string message)
    {
        messageText.text = message;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
