/*
 * A CellView marked as a bar through the inherited boardBarView flag, with a tintable circle
 * image.
 */
using UnityEngine.UI;
using UnityEngine;

public class BoardBarView : CellView
{

    public Image circleBarView;
    public BoardBarView()
    {
        boardBarView = true;
    }

    public void SetupBarCircleColor(Color color)
    {
        circleBarView.color = color;
    }
}
