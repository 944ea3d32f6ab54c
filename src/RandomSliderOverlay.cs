/*
 * Keeps an optional overlay image active only while this object is enabled; OnHideAnimationEnd
 * switches the object off, which also hides that image.
 */
using UnityEngine;

public class RandomSliderOverlay : MonoBehaviour
{
    public GameObject overlayImage;
    
    void OnEnable()
    {
        if (overlayImage != null)
            overlayImage.gameObject.SetActive(true);
    }

    void OnDisable()
    {
        if (overlayImage != null)
            overlayImage.gameObject.SetActive(false);
    }

    void OnHideAnimationEnd()
    {
        gameObject.SetActive(false);
    }
}
