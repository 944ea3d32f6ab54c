using UnityEngine;

/// <summary>
/// A club's statistics whose chart points a value popup describes: the popup asks its parent view
/// for the text of the point it was opened on. ManageClubMainContent is one.
/// </summary>
public abstract class DynamicClubInfo : MonoBehaviour
{
    public abstract string GetTextForIndicatorPosition(int position);
}
