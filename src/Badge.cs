/*
 * Shows a count in the label and shows the icon only for counts above zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class Badge : MonoBehaviour {

    [SerializeField]
    private GameObject icon;

    [SerializeField]
    private Text text;

    public int Number {
        set {
            text.text = value.ToString();
            icon.SetActive(value > 0);
        }
    }
}
