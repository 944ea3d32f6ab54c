using UnityEngine;

/// <summary>
/// A tab's button; TabsController marks the one of the shown tab.
/// </summary>
public class TabButton : MonoBehaviour
{
    [SerializeField] private int tabIndex;
    [SerializeField] private GameObject selectedMark;

    public int TabIndex
    {
        get { return tabIndex; }
    }

    public bool Selected
    {
        set { selectedMark.SetActive(value); }
    }
}
