/*
 * Resets the connection-lost popup every time it is shown: it hides the try counter, sets the
 * panel height to 370 while keeping its width, and clears the remaining-time text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConnectionLostPopup : MonoBehaviour
{
    [SerializeField]
    private Text tryCountText;
    [SerializeField]
    private Text disconnectionLeftText;
    [SerializeField]
    private RectTransform rect;

    private void OnEnable()
    {
        tryCountText.gameObject.SetActive(false);

        if (rect != null)
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, 370);

        disconnectionLeftText.text = "";
    }
}
