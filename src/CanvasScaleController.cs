/*
 * Switches a CanvasScaler between matching screen width and matching height as the screen's
 * width-to-height ratio crosses a configured threshold. Start caches the scaler and applies the
 * setting once. Update recomputes the ratio every frame and reapplies only when it differs from
 * the cached lastAspect.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasScaleController : MonoBehaviour
{
    public bool screenIsTooWidth;
    [SerializeField]
    private bool horizontal = true;
    [SerializeField]
    private float horizontalMaxAspect = 1.78f;
    [SerializeField]
    private float verticalMaxAspect = 0.56f;

    private float lastAspect;
    private CanvasScaler scaler;

    private void Start()
    {
        this.scaler = this.GetComponent<CanvasScaler>();
        this.SetupCanvasScale();
    }

    private void Update()
    {
        // This is an exact float comparison with the ratio cached by SetupCanvasScale, so any
        // resolution change that alters the ratio triggers a refresh.
        if (((float)Screen.width / (float)Screen.height).Equals(this.lastAspect) == false)
        {
            this.SetupCanvasScale();
        }
    }

    private void SetupCanvasScale()
    {
        // Example: 2400x1080 gives 2.22, which is above 1.78 in horizontal mode, so
        // matchWidthOrHeight becomes 1 (match height). 1920x1080 gives 1.777, which is not above
        // 1.78, so it becomes 0 (match width).
        this.lastAspect = (float)Screen.width / (float)Screen.height;
        if (this.horizontal)
        {
            if (this.lastAspect > this.horizontalMaxAspect)
                this.scaler.matchWidthOrHeight = 1;
            else
                this.scaler.matchWidthOrHeight = 0;
        }
        else
        {
            if (this.lastAspect > this.verticalMaxAspect)
                this.scaler.matchWidthOrHeight = 1f;
            else
                this.scaler.matchWidthOrHeight = 0f;
            // This flag is written only in vertical mode; in horizontal mode it keeps whatever
            // value it last had.
            this.screenIsTooWidth = this.lastAspect > this.verticalMaxAspect;
        }
    }
}
