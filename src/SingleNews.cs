/*
 * Shows one news item, fetched by id each time the object is enabled, with the content hidden
 * behind a loading indicator until the reply arrives. The id is set from outside before
 * activation, and the back button returns to the list through the screen controller.
 */
using UnityEngine;
using UnityEngine.UI;

public class SingleNews : MonoBehaviour
{
    [SerializeField] private Text subject;
    [SerializeField] private Text message;
    public Button backButton;
    public GameObject loadingIndicator;
    public AvatarLoader avatarLoader;

    public NewsScreenController newsScreenController;
    public long id;

    private NetworkHelper networkHelper = new NetworkHelper();    

    public string Subject {
        set
        {
            subject.text = value;
        }
    }
    public string Message {
        set
        {
            message.text = value;
        }
    }

    /// <summary>
    /// Start runs after the first OnEnable, so the first request is already sent when the back
    /// button is wired.
    /// </summary>
    void Start() {
        backButton.onClick.AddListener(newsScreenController.ShowNewsList);
    }

    private void OnEnable()
    {
        // Content is hidden before the request so that text from the previously viewed item
        // doesn't show while loading.
        ShowObjects(false);
        loadingIndicator.SetActive(true);
        GetNewsDetail();
    }

    private void GetNewsDetail() {

        // Asks for one item keyed by id; only the first entry of the reply is shown.
        NewsRequest request = new NewsRequest(UserInfo.UserHash, id, 1);
        string json = JsonUtility.ToJson(request);

        StartCoroutine(networkHelper.Post("service/client/get_news", json, (string response) =>
        {
            loadingIndicator.SetActive(false);
            Debug.Log(response);
            NewsServerResponse newsResponse = JsonUtility.FromJson<NewsServerResponse>(response);
            if (newsResponse.success)
            {
                // With an empty result the previous item's text and picture are cleared (an empty
                // path loads the default picture below).
                if (newsResponse.content.Length != 0)
                {
                    Subject = newsResponse.content[0].news_head;
                    Message = newsResponse.content[0].news_text;
                    avatarLoader.LoadAvatar(newsResponse.content[0].news_picture);
                }
                else
                {
                    Subject = Message = "";
                    avatarLoader.avatarPath = "";
                }

                avatarLoader.LoadAvatar(avatarLoader.avatarPath);
                loadingIndicator.SetActive(false);
                ShowObjects(true);
                Debug.Log("GetNewsDetail.Success = true");
            }
            else
            {
                // On failure the content stays hidden; the back button shows, so the view can be left.
                backButton.gameObject.SetActive(true);
                Debug.Log("GetNewsDetail.Success = false");
            }
        }));
    }

    /// <summary>
    /// The back button, picture, subject and message are shown or hidden together; the loading
    /// indicator is handled separately.
    /// </summary>
    private void ShowObjects(bool show)
    {        
        backButton.gameObject.SetActive(show);
        avatarLoader.gameObject.SetActive(show);
        subject.gameObject.SetActive(show);
        message.gameObject.SetActive(show);
    }
}
