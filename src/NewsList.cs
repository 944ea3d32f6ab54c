/*
 * Shows news in an EnhancedScroller as a list loaded page by page from the server. GetNewsOnEnable
 * fetches a first page of five; when scrolling stops at the very end, the next count items after
 * lastNewsID are requested and appended. Each reply is merged into data, and the scroller is
 * cleared and reloaded at a position near the old end. Disabling the object drops the list and
 * resets lastNewsID, so the next showing starts over.
 */
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using EnhancedUI;

public class NewsList : MonoBehaviour, IEnhancedScrollerDelegate
{
    public GameObject loadingIndicator;
    public EnhancedScroller scroller;
    public EnhancedScrollerCellView cellViewPrefab;

    private NetworkHelper networkHelper = new NetworkHelper();
    private SmallList<NewsCellItem> data = new SmallList<NewsCellItem>();
    public int count;
    public bool firstShown;
    public bool lastShown;
    /// <summary>
    /// Id of the last item loaded; it is sent as the starting id of the next page.
    /// </summary>
    public long lastNewsID;

    void Start()
    {
        scroller.Delegate = this;
        scroller.scrollerScrollingChanged = StopScrolling;
    }

    private void OnDisable()
    {
        lastNewsID = 0;
        scroller.ClearAll();
        data.Clear();
    }

    public void GetNewsOnEnable()
    {
        // A list that still holds items is kept as it is, so returning to the screen doesn't
        // reload it.
        if (data.Count != 0)
        {
            return;
        }

        loadingIndicator.SetActive(true);
        GetNews(0, 5, true);
    }

    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return data.Count;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        // Every cell has the same fixed size of 650.
        return 650;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        NewsItem newsItemView;

        newsItemView = scroller.GetCellView(cellViewPrefab) as NewsItem;

        newsItemView.index = dataIndex;
        newsItemView.id = data[dataIndex].id;
        newsItemView.SetDescription(data[dataIndex].news_text);
        newsItemView.SetHeader(data[dataIndex].news_head);
        newsItemView.SetAvatar(data[dataIndex].news_picture);
        newsItemView.avatarLoader.LoadAvatar(data[dataIndex].news_picture);

        return newsItemView;
    }


    void StopScrolling(EnhancedScroller scroller, bool scrolling)
    {
        if (scrolling)
        {
            return;
        }

        // Only a stop at the end of the last cell loads more; e.g. with 10 items EndDataIndex must
        // be 9 and the normalized position at least 1.
        if (scroller.EndDataIndex == data.Count - 1 && scroller.NormalizedScrollPosition >= 1)
        {
            GetNews(lastNewsID, count);
            return;
        }
    }

    private void GetNews(long id, int count, bool after = true)
    {
        NewsRequest newsRequest = new NewsRequest(UserInfo.UserHash, id, count);
        string json = JsonUtility.ToJson(newsRequest);
        StartCoroutine(networkHelper.Post("service/client/get_news", json, (string response) =>
        {
            loadingIndicator.SetActive(false);
            NewsServerResponse newsResponse = JsonUtility.FromJson<NewsServerResponse>(response);
            if (newsResponse.success)
            {
                // An empty page leaves the list and scroll position as they are.
                if (newsResponse.content.Length == 0)
                {
                    return;
                }

                // Worked example: with 5 items, scrollPos is 5 - (1 - 0.5) = 4.5; after 5 more
                // arrive it is divided by 10 to give 0.45, near the old end. An empty list gives
                // 0, the top.
                float scrollPos = data.Count != 0 ? data.Count - (1 - 0.1f * data.Count) : 0;

                scroller.ClearAll();

                if (after)
                {
                    for (int i = 0; i < newsResponse.content.Length; i++)
                    {
                        data.Add(newsResponse.content[i]);
                    }
                    lastNewsID = data[data.Count - 1].id;
                }
                else
                {
                    // Walking the batch backwards while inserting at 0 keeps its order at the
                    // front of the list.
                    for (int i = newsResponse.content.Length - 1; i > -1; i--)
                    {
                        data.Insert(newsResponse.content[i], 0);
                    }
                }

                if (scrollPos != 0)
                {
                    scrollPos /= data.Count;
                }

                scroller.ReloadData(scrollPos);
            }
            else
            {
                Debug.Log("NewsServerResponse.Success = false");
            }
        }));
    }

    // Обновление новостей
    private void Update()
    {
        // Pressing S reloads the first page in place of the current list.
        if (Input.GetKeyDown(KeyCode.S))
        {
            scroller.ClearAll();
            data.Clear();
            GetNews(0, 5);
        }
    }
}

public class NewsRequest
{
    public string user_hash;
    public long id;
    public int count;

    public NewsRequest(string user_hash, long id, int count)
    {
        this.user_hash = user_hash;
        this.id = id;
        this.count = count;
    }
}

[System.Serializable]
public class NewsCellItem
{
    public long id;
    public string news_head;
    public string news_text;
    public string news_picture;
}

[System.Serializable]
public class NewsServerResponse
{
    public bool success;
    public NewsCellItem[] content;
    public int code = 99;
}
