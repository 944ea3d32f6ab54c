/*
 * Turns the AspectRatioFitter on or off to follow MenuCanvasScaleController.screenIsTooWidth, and
 * acts only on the frame when that flag changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuRootUIWidthController : MonoBehaviour
{
    public MenuCanvasScaleController canvasScaleController;
    public AspectRatioFitter aspectRatioFitter;

    /// <summary>
    /// Starts false, so a false flag on the first frame changes nothing.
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
                // Once the fitter is off, all four edges of its rect are set to 0 through the
                // SetLeft, SetRight, SetTop and SetBottom helpers.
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
