/*
 * Sets a label's text and moves the label horizontally by text length, keeping its vertical
 * anchored position, so that longer values are shifted left.
 */
using UnityEngine;
using UnityEngine.UI;

public class InGameRateTextController : MonoBehaviour
{
    [SerializeField] private Text text;

    public string Text
    {
        set
        {
            text.text = value;
            int textLength = value.Length;
            const float defaultXCoord = 70;
            float xCoord = defaultXCoord;
            // Lengths of five or more give 45.5, a length of four gives 64, and shorter texts stay
            // at 70; for example "12.5" has four characters and lands at 64.
            if(textLength > 4)
                xCoord = 45.5f;
            else if(textLength > 3)
                xCoord = 64;
            RectTransform transform = GetComponent<RectTransform>();
            transform.anchoredPosition = new Vector2(xCoord, transform.anchoredPosition.y);
        }
    }
}
