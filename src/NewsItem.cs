/*
 * A scrolling list cell that shows one news entry's header, description and avatar, and on a
 * button click asks the scene's NewsScreenController to open the entry whose id it holds.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;

public class NewsItem : EnhancedScrollerCellView
{
    [SerializeField]
    private Text header;

    [SerializeField]
    private Text description;

    [SerializeField]
    private Button button;

    public AvatarLoader avatarLoader;
    public int index;
    /// <summary>
    /// The id that ShowSingleNews passes on, so it must be set whenever the cell is reused.
    /// </summary>
    public long id;

    private void Start()
    {
        button.onClick.AddListener(ShowSingleNews);
    }

    public void SetHeader(string header)
    {
        this.header.text = header;
    }

    public void SetDescription(string description)
    {
        this.description.text = description;
    }

    public void SetAvatar(string path)
    {
        avatarLoader.LoadAvatar(path);
    }

    private void ShowSingleNews()
    {
        // The controller is looked up in the scene on every click.
        FindObjectOfType<NewsScreenController>().ShowSingleNews(id);
    }
}
