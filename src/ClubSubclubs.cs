/*
 * Lists the sub-clubs of the club open in the parent ClubController and opens a detail popup for
 * the one tapped. Each enable clears the list, shows the loading indicator and posts the user hash
 * and the club hash. The reply's clubs become SubclubItem rows under content, or the empty notice
 * appears when none come back. A tapped row passes its own id and balance, together with the
 * parent's hash and balance, to ClubDetailPopup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ClubSubclubs : MonoBehaviour
{
    /// <summary>
    /// Shape of one sub-club in the server reply, read by JsonUtility; it is private and separate
    /// from the global ClubModel.
    /// </summary>
    [Serializable]
    private class ClubModel
    {
        public string club_name = "";
        public string avatar = "";
        public long club_id; // Id клуба для администратора данного клуба
        public long amount;  // Баланс данного клуба у администратора
        public long user_count;
        public long agent_count;
    }

    public SubclubItem prefabSubclub;

    public RectTransform content;
    
    public GameObject noSubclubs;

    private NetworkHelper networkHelper = new NetworkHelper();
    
    public GameObject loadingIndicator;

    private void OnEnable()
    {
        GetSubclubs();
    }

    private void CleanSubclubs()
    {
        // Destroy takes effect at the end of the frame, so the old rows disappear only after this
        // call returns.
        foreach (Transform eachContent in content)
        {
            Destroy(eachContent.gameObject);
        }
    }

    public void GetSubclubs()
    {
        CleanSubclubs();
        noSubclubs.SetActive(false);
        loadingIndicator.SetActive(true);

        string userHash = UserInfo.UserHash;
        ClubServerRequest c = new ClubServerRequest();
        c.user_hash = userHash;
        // Needs a ClubController among the parents, and sends the hash it holds at the time of the
        // call.
        c.club_hash = GetComponentInParent<ClubController>().club_hash;

        string json = JsonUtility.ToJson(c);
        StartCoroutine(
            networkHelper.Post("service/client/subclubs/get_clubs", json, response =>
            {
                loadingIndicator.SetActive(false);
                SubclubsResponse subclubsResponse = JsonUtility.FromJson<SubclubsResponse>(response);

                // Content holds only the clubs from this reply, because the rows were cleared
                // before the request.
                if (subclubsResponse.content.Length != 0)
                {
                    CreateSubclubsUI(subclubsResponse.content);
                }
                else
                {
                    noSubclubs.SetActive(true);
                }
            }
            )
        );
    }

    private void CreateSubclubsUI(ClubModel[] clubs)
    {
        foreach (ClubModel club in clubs)
        {
            SubclubItem newSubclubItem = Instantiate(prefabSubclub, content);
            // The member count shown is users plus agents; for example, 5 users and 2 agents give
            // 7.
            newSubclubItem.Init(club.club_id, club.club_name, club.avatar, club.amount, (club.user_count + club.agent_count));
            
            newSubclubItem.GetComponent<Button>().onClick.AddListener(() =>
            {
                ShowSubclubDetail(newSubclubItem);
            });
        }
    }

    private void ShowSubclubDetail(SubclubItem item)
    {
        ClubController controller = GetComponentInParent<ClubController>();
        ClubDetailPopup popup = PopupsController.GetPopup<ClubDetailPopup>();
        popup.Show(controller.club_hash, item.ClubId, controller.Amount, item.ClubAmount);
    }

    [Serializable]
    private class SubclubsResponse : ServerResponse
    {
        public ClubModel[] content;
    }
}
