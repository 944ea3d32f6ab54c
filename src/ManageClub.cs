/*
 * Club management panel: it switches between the main content and the statistics, and deletes the
 * club after a confirmation popup. club_hash is set from outside before use. The delete request
 * posts that hash with the user hash, and on success presses the back button and refreshes user
 * data. The remove button is shown only when the parent ClubController marks the user as creator.
 */
using UnityEngine;
using UnityEngine.UI;

public class ManageClub : MonoBehaviour
{
    [SerializeField]
    private Button removeClubButton;
    
    [SerializeField]
    private Button statisticButton;

    [SerializeField]
    private ClubRemoveConfirmationPopup clubRemoveConfirmationPopup;

    [SerializeField]
    private GameObject mainContent;

    [SerializeField]
    private GameObject statistic;

    [SerializeField]
    private GameObject clubEditPopup;
    
    [SerializeField]
    private Button backButton;

    /// <summary>
    /// Set by ClubsScreenController when a creator or agent enters a club; ManageClubMainContent
    /// also reads it for its requests.
    /// </summary>
    public string club_hash = "";
    
    private NetworkHelper networkHelper = new NetworkHelper();
    
    private void Start()
    {
        removeClubButton.onClick.AddListener(RemoveClubButtonAction);
        statisticButton.onClick.AddListener(ShowStatistic);
    }

    private void ShowMainContent()
    {
        mainContent.SetActive(true);
        statistic.SetActive(false);
    }

    private void ShowStatistic()
    {
        mainContent.SetActive(false);
        statistic.SetActive(true);
    }

    private void RemoveClubButtonAction()
    {
        // Shows the shared confirmation popup with the current club id and passes ClubIdConfirm as
        // the action to run on confirmation.
        PopupsController.GetPopup<ClubRemoveConfirmationPopup>().ShowDialog(GetComponentInParent<ClubController>().ClubId, ClubIdConfirm);
    }

    private void OnEnable()
    {
        ShowMainContent();
        // Re-evaluated on each enable, because the same panel serves whichever club was entered
        // last.
        removeClubButton.gameObject.SetActive(GetComponentInParent<ClubController>().creator);
    }
    
    private void OnDisable()
    {
        // Closing the panel also closes the edit popup, so the popup is not open when the panel is
        // shown again.
        clubEditPopup.SetActive(false);
    }
    
    private void RemoveClubConfirm()
    {
        clubRemoveConfirmationPopup.ShowDialog(GetComponentInParent<ClubController>().ClubId, ClubIdConfirm);
    }
    
    private void ClubIdConfirm()
    {
        string userHash = UserInfo.UserHash;
        ClubServerRequest c = new ClubServerRequest();
        c.user_hash = userHash;
        c.club_hash = this.club_hash;
        string json = JsonUtility.ToJson(c);
        StartCoroutine(networkHelper.Post("service/clubs/delete_club", json, response =>
                {
                    ServerResponse serverResponse = JsonUtility.FromJson<ServerResponse>(response);

                    // On failure nothing is shown and the panel stays open.
                    if (serverResponse.success)
                    {
                        backButton.onClick.Invoke();
                        UserDataManager.Instance.UpdateUserData();
                    }
                }
        ));
    }
}
