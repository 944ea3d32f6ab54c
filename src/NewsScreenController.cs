/*
 * Switches the news screen between the list and a single item; showing the screen shows the list.
 */
using UnityEngine;

public class NewsScreenController : ScreenComponent
{
    [SerializeField] private GameObject newsListObject;
    [SerializeField] private GameObject singleNewsObject;
    [SerializeField] private NewsList newsList;
    [SerializeField] private SingleNews singleNews;

    public void ShowSingleNews(long id)
    {
        // The id must be set before the object is activated, because the single-news view requests
        // its item when it is enabled.
        singleNews.id = id;
        newsListObject.SetActive(false);
        singleNewsObject.SetActive(true);
    }

    /// <summary>
    /// Opening the screen shows the list, from its first page.
    /// </summary>
    public override void Show()
    {
        base.Show();
        ShowNewsList();
    }

    public void ShowNewsList()
    {
        newsListObject.SetActive(true);
        singleNewsObject.SetActive(false);
        newsList.GetNewsOnEnable();
    }
}
