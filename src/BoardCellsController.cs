/*
 * Applies the inspector's padding and horizontal spacing to the board's four quadrant grids, then
 * switches each active ChipView to the new or old design. BoardsController.SetBoardView calls it
 * after a board change.
 */
using UnityEngine;
using UnityEngine.UI;

public class BoardCellsController : MonoBehaviour
{
    [SerializeField]
    private GridLayoutGroup topLeftLayoutGroup;

    [SerializeField]
    private GridLayoutGroup topRightLayoutGroup;

    [SerializeField]
    private GridLayoutGroup bottomLeftLayoutGroup;

    [SerializeField]
    private GridLayoutGroup bottomRightLayoutGroup;

    public int paddingLeftTopLeft;

    public int paddingLeftTopRight;

    public int paddingLeftBottom;

    public int bottomCellsPadding;

    public float spacingXTop;

    public float spacingXBottom;

    public bool newChipDesign;

    public void UpdateView()
    {
        topLeftLayoutGroup.padding.left = paddingLeftTopLeft;
        // Only x changes; the whole vector is reassigned so that the existing y spacing is kept.
        topLeftLayoutGroup.spacing = new Vector2(spacingXTop, topLeftLayoutGroup.spacing.y);

        topRightLayoutGroup.padding.left = paddingLeftTopRight;
        topRightLayoutGroup.spacing = new Vector2(spacingXTop, topRightLayoutGroup.spacing.y);

        // Both bottom grids share one left padding and one spacing, while the two top grids differ
        // in left padding.
        bottomLeftLayoutGroup.padding.left = paddingLeftBottom;
        bottomLeftLayoutGroup.spacing = new Vector2(spacingXBottom, bottomLeftLayoutGroup.spacing.y);
        bottomRightLayoutGroup.padding.left = paddingLeftBottom;
        bottomRightLayoutGroup.spacing = new Vector2(spacingXBottom, bottomRightLayoutGroup.spacing.y);

        bottomLeftLayoutGroup.padding.bottom = bottomCellsPadding;
        bottomRightLayoutGroup.padding.bottom = bottomCellsPadding;

        // FindObjectsOfType finds only active chips, so inactive ones keep their current design.
        ChipView[] chips = FindObjectsOfType<ChipView>();
        for (int i = 0; i < chips.Length; i++)
        {
            if (newChipDesign)
            {
                chips[i].SetNewDesign();
            }
            else
            {
                chips[i].SetOldDesign();
            }
        }
    }
}
