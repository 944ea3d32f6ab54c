using UnityEngine;

/// <summary>
/// A popup: shown and hidden by activating its object. PopupsController finds it.
/// </summary>
public class PopupComponent : MonoBehaviour
{
    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
