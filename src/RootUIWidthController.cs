/*
 * Enables the AspectRatioFitter while CanvasScaleController reports screenIsTooWidth and disables
 * it otherwise, acting only on the frame that flag changes; on disabling, all four rect edges are
 * set to 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class RootUIWidthController : MonoBehaviour
{
    public CanvasScaleController canvasScaleController;
    public AspectRatioFitter aspectRatioFitter;

    /// <summary>
    /// Holds the flag seen on the last frame, and starts false.
    /// </summary>
    private bool screenIsWidth;

    private void Update()
    {
        if (this.screenIsWidth != this.canvasScaleController.screenIsTooWidth)
        {
            if (this.canvasScaleController.screenIsTooWidth)
            {
                this.aspectRatioFitter.enabled = true;
            }
            else
            {
                this.aspectRatioFitter.enabled = false;
                var rt = this.aspectRatioFitter.GetComponent<RectTransform>();
                rt.SetLeft(0);
                rt.SetRight(0);
                rt.SetTop(0);
                rt.SetBottom(0);
            }
        }

        this.screenIsWidth = this.canvasScaleController.screenIsTooWidth;
    }
}
