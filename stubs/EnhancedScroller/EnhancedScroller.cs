// Stand-in for the EnhancedScroller asset (EnhancedUI.EnhancedScroller): a scroller that asks its
// delegate for every cell and keeps them all as children of its object, in order; nothing is
// scrolled or recycled.
using System.Collections.Generic;
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    public interface IEnhancedScrollerDelegate
    {
        int GetNumberOfCells(EnhancedScroller scroller);
        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);
        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }

    public class EnhancedScrollerCellView : MonoBehaviour
    {
        public int dataIndex;
        public int cellIndex;
    }

    public class EnhancedScroller : MonoBehaviour
    {
        public IEnhancedScrollerDelegate Delegate { get; set; }

        private readonly List<EnhancedScrollerCellView> cellViews = new List<EnhancedScrollerCellView>();

        public void ReloadData()
        {
            foreach (var cellView in cellViews)
            {
                Destroy(cellView.gameObject);
            }
            cellViews.Clear();
            if (Delegate == null)
            {
                return;
            }
            int count = Delegate.GetNumberOfCells(this);
            for (int i = 0; i < count; i++)
            {
                var cellView = Delegate.GetCellView(this, i, i);
                cellView.dataIndex = i;
                cellView.cellIndex = i;
                cellView.gameObject.SetActive(true);
            }
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
        {
            var cellView = Instantiate(cellPrefab, transform);
            cellViews.Add(cellView);
            return cellView;
        }
    }
}
