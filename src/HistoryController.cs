using System;
using EnhancedUI.EnhancedScroller;
using UnityEngine;

/// <summary>
/// Base of the history lists: the scroller and its cell prefab, the loading indicator, the no-history
/// text and the date range of the request (the last week). Each showing of the list loads it again.
/// </summary>
public class HistoryController : MonoBehaviour
{
    public EnhancedScroller scroller;
    public EnhancedScrollerCellView cellViewPrefab;
    public GameObject loadingIndicator;
    public GameObject textNoHistory;
    public GameObject topPanel;

    protected NetworkHelper networkHelper = new NetworkHelper();
    protected string user_hash;
    protected DateTime fromDate;
    protected DateTime toDate;
    private bool started;

    protected virtual void Start()
    {
        started = true;
        GetHistory();
    }

    private void OnEnable()
    {
        if (started)
        {
            GetHistory();
        }
    }

    public virtual void CleanHistory()
    {
    }

    /// <summary>
    /// Shows the loader and clears the old rows; the subclass then asks the server.
    /// </summary>
    protected virtual void GetHistory()
    {
        toDate = DateTime.Now;
        fromDate = toDate.AddDays(-7);
        loadingIndicator.SetActive(true);
        textNoHistory.SetActive(false);
        CleanHistory();
    }
}
