// Stand-in for the EnhancedScroller asset (EnhancedUI.EnhancedScroller): a scroller that asks its
// delegate for every cell and keeps them all as children of its object, in order; nothing is
// recycled. A slider on its object is its scroll bar: a slide to 1 scrolls to the end.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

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

    public delegate void ScrollerScrollingChangedDelegate(EnhancedScroller scroller, bool scrolling);

    public class EnhancedScroller : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public IEnhancedScrollerDelegate Delegate { get; set; }
        public ScrollerScrollingChangedDelegate scrollerScrollingChanged;

        // Every cell is shown, so the last one is always in view.
        public int EndDataIndex { get { return cellViews.Count - 1; } }

        public float NormalizedScrollPosition
        {
            get { var bar = GetComponent<Slider>(); return bar == null ? 0 : bar.value; }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            scrollerScrollingChanged?.Invoke(this, true);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            scrollerScrollingChanged?.Invoke(this, false);
        }

        public void ReloadData(float scrollPositionFactor)
        {
            ReloadData();
            var bar = GetComponent<Slider>();
            if (bar != null) bar.value = scrollPositionFactor;
        }

        public void ClearAll()
        {
            foreach (var cellView in cellViews)
            {
                Destroy(cellView.gameObject);
            }
            cellViews.Clear();
        }

        private readonly List<EnhancedScrollerCellView> cellViews = new List<EnhancedScrollerCellView>();

        public void ReloadData()
        {
            ClearAll();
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
