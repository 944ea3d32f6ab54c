/*
 * Each enable clears the list, shows the loading indicator and requests the operations with the
 * user hash and the club hash of the nearest parent ClubController. The reply's content is
 * appended, the empty text is set and the scroller is reloaded. The scroller then reads the three
 * delegate methods for the count, the size and the cell.
 */
using System;
using EnhancedUI;
using EnhancedUI.EnhancedScroller;
using UnityEngine;

/// <summary>
/// The club's operation history (ClubsScreenController.clubOperationHistory): the user's operations
/// in the club of the parent ClubController, fetched on each enable, one ClubOperationHistoryItem
/// each.
/// </summary>
public class ClubOperationHistory : MonoBehaviour, IEnhancedScrollerDelegate
{
    public EnhancedScroller scroller;
    public EnhancedScrollerCellView cellViewPrefab;
    public GameObject textNoHistory;
    public GameObject loadingIndicator;

    private NetworkHelper networkHelper = new NetworkHelper();
    private SmallList<ClubOperationHistoryData> _data = new SmallList<ClubOperationHistoryData>();

    [Serializable]
    private class OperationsResponse : ServerResponse
    {
        public ClubOperationHistoryData[] content;
    }

    private void Start()
    {
        scroller.Delegate = this;
    }

    private void OnEnable()
    {
        // Cleared before the request, so each fetch replaces the last one instead of adding to it.
        _data.Clear();
        loadingIndicator.SetActive(true);
        textNoHistory.SetActive(false);
        // Read on each enable, so the club used is the one the parent holds at that moment.
        ClubServerRequest request = new ClubServerRequest { user_hash = UserInfo.UserHash, club_hash = GetComponentInParent<ClubController>().club_hash };
        StartCoroutine(networkHelper.Post("service/client/get_club_operations", JsonUtility.ToJson(request), response =>
        {
            loadingIndicator.SetActive(false);
            foreach (var item in JsonUtility.FromJson<OperationsResponse>(response).content)
            {
                _data.Add(item);
            }
            textNoHistory.SetActive(_data.Count == 0);
            scroller.ReloadData();
        }));
    }

    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return _data.Count;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        // Every row gets the same height, 140, whatever its operation.
        return 140;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        // The scroller recycles cells made from this prefab, and SetView redraws each one for its
        // data index.
        ClubOperationHistoryItem cellView = scroller.GetCellView(cellViewPrefab) as ClubOperationHistoryItem;
        cellView.SetView(_data[dataIndex]);
        return cellView;
    }
}
