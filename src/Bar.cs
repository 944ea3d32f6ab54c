/*
 * Holds an Image and a Button; SetColor tints the image.
 */
using UnityEngine;
using UnityEngine.UI;

public class Bar : MonoBehaviour
{
    public Image image;
    public Button button;

    void Start()
    {

    }

    public void SetColor(Color color)
    {
        image.color = color;
    }

}
