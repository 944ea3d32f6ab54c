/*
 * Shows borne-off chips as the child images under images. ChipColor sets every child's sprite,
 * DiscardedChipsCount makes the first N children visible, and Highlight toggles a separate image.
 */
using UnityEngine;
using UnityEngine.UI;

public class DiscardedChips : MonoBehaviour
{

    [SerializeField]
    Sprite whiteChip;
    [SerializeField]
    Sprite blackChip;
    [SerializeField] 
    GameObject highlightImage;
    [SerializeField]
    RectTransform images;

    public RectTransform discardedChipPositionRect;

    int discardedChipsCount;

    public ChipColor ChipColor
    {
        set
        {
            for (int i = 0; i < images.childCount; i++)
                images.GetChild(i).GetComponent<Image>().sprite = 
                    value == ChipColor.White ? whiteChip : blackChip;
        }
    }

    public int DiscardedChipsCount
    {
        get
        {
            return discardedChipsCount;
        }
        set
        {
            discardedChipsCount = value;
            // Hidden children stay active and only become transparent. For example, a count of 3
            // shows children 0 to 2, and a count above the child total shows them all.
            for (int i = 0; i < images.childCount; i++)
                images.GetChild(i).GetComponent<Image>().color = new Color(1f, 1f, 1f, i < discardedChipsCount ? 1f : 0f);
        }
    }

    public bool Highlight
    {
        set
        {
            highlightImage.SetActive(value);
        }
    }
}
