/*
 * Switches the CanvasScaler between matching width and matching height whenever the screen aspect
 * ratio changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuCanvasScaleController : MonoBehaviour
{
    public float maxSize = .7f;
    private CanvasScaler scaler;
    float lastAspect = 0;

    public bool screenIsTooWidth = false;

    void Start ()
    {
        scaler = GetComponent<CanvasScaler>();
        SetupCanvasScale ();
    }

    void Update ()
    {
        // The exact comparison means scaling is recomputed only when the aspect changes;
        // lastAspect starts at 0, so no real screen matches it before the first setup.
        if ((Screen.width / (float)Screen.height).Equals (lastAspect))
        {
            return;
        }

        SetupCanvasScale();
    }

    void SetupCanvasScale()
    {
        lastAspect = Screen.width / (float)Screen.height;
        // 1920x1080 gives about 1.78, above 0.7, so height is matched (1); 1080x1920 gives 0.5625,
        // so width is matched (0).
        scaler.matchWidthOrHeight = lastAspect > maxSize ? 1 : 0;
        screenIsTooWidth = lastAspect > maxSize;
    }
}
