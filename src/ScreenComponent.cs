using UnityEngine;

/// <summary>
/// A menu screen: shown and hidden by activating its object. ScreensController finds it.
/// </summary>
public class ScreenComponent : MonoBehaviour
{
    protected virtual void Awake()
    {
    }

    public virtual void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
