/*
 * A single key of the on-screen keyboard that passes its clicks to the parent Keyboard and, on
 * Shift, relabels itself by the same bigSign-or-smallSign rule.
 */
using UnityEngine;
using UnityEngine.UI;

public class KeyboardButton : MonoBehaviour
{
    public string smallSign;
    public string bigSign;

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(Click);
    }

    private void Click()
    {
        GetComponentInParent<Keyboard>().ButtonClick(this);
    }

    public void Shift(bool shift)
    {
        var text = smallSign;
        if (shift && !string.IsNullOrEmpty(bigSign))
        {
            text = bigSign;
        }

        GetComponentInChildren<Text>().text = text;
    }
}
