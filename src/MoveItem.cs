/*
 * Scroller cell for one move-history row, holding references to its text fields and divider image.
 */
using UnityEngine;

public class MoveItem: EnhancedUI.EnhancedScroller.EnhancedScrollerCellView
{
    public UnityEngine.UI.Text TextTs;
    public UnityEngine.UI.Text TextMoveP;
    public UnityEngine.UI.Text TextMoveS;
    public UnityEngine.UI.Text TextResult;
    public UnityEngine.UI.Image line;

}
