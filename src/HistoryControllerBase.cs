using System;
using EnhancedUI.EnhancedScroller;
using UnityEngine;

/// <summary>
/// Base of the history lists: the scroller and its row prefab, the loading and empty-list marks,
/// and the dates asked for (the last seven days), loaded each time the list is shown.
/// </summary>
public class HistoryController : MonoBehaviour
{
    [SerializeField]
    protected EnhancedScroller scroller;
    [SerializeField]
    protected EnhancedScrollerCellView cellViewPrefab;
    [SerializeField]
    protected GameObject loadingIndicator;
    [SerializeField]
    protected GameObject textNoHistory;

    protected NetworkHelper networkHelper = new NetworkHelper();
    protected string user_hash;
    protected DateTime fromDate = DateTime.Now.AddDays(-7);
    protected DateTime toDate = DateTime.Now;

    protected virtual void Start()
    {
    }

    protected virtual void OnEnable()
    {
        GetHistory();
    }

    public virtual void CleanHistory()
    {
    }

    protected virtual void GetHistory()
    {
        loadingIndicator.SetActive(true);
        textNoHistory.SetActive(false);
        CleanHistory();
    }
}
