/*
 * Base popup: Show activates the object and sets the animator's show flag. Hide only clears the
 * flag, and the object stays active until OnHideAnimationEnd deactivates it.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(CanvasGroup))]
public class Popup : MonoBehaviour
{
    public void Show()
    {
        gameObject.SetActive(true);
        GetComponent<Animator>().SetBool("show", true);
    }

    public void Hide()
    {
        GetComponent<Animator>().SetBool("show", false);
    }

    public void OnHideAnimationEnd()
    {
        gameObject.SetActive(false);
    }
}
