/*
 * Assigns triangle objects to the board's CellView components and returns this object's children
 * as an ordered list of selection images. The serialized revert flag decides whether that list
 * runs from the first child to the last or from the last to the first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CellSelectionImageGroup : MonoBehaviour {

    [SerializeField]
    private bool revert;

    [SerializeField]
    private GameObject cellsContainer;

    [SerializeField]
    private GameObject[] triangles;

    public void SelectHighlightTriangles()
    {
        CellView[] views = cellsContainer.GetComponentsInChildren<CellView>();

        for (int i = 0; i < views.Length; i++)
        {
            // Cells and triangles are paired by index, so the triangles array needs at least as
            // many entries as there are CellView components under cellsContainer. Any extra
            // triangles stay unassigned.
            views[i].triangle = triangles[i];
        }        
    }

    public List<GameObject> GetSelectionImages()
    {           				

        List<GameObject> images = new List<GameObject>();

        if (revert)
        {
            // With revert set, children A, B, C are returned as C, B, A.
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                images.Add(transform.GetChild(i).gameObject);
            }
        }
        else
        {
            for (int i = 0; i < transform.childCount; i++)
            {                
                images.Add(transform.GetChild(i).gameObject);
            }
        }

        return images;
    }
}
