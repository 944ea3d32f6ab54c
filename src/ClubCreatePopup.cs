/*
 * Builds a JSON request from the two input fields and the stored user hash and posts it in a
 * coroutine. On failure the reply callback shows an error dialog. In both cases it then hides the
 * popup and reloads the list through the ClubsScreenController it finds in the scene.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Creates a club with the typed name and description; on success the list is loaded again and
/// shows it as the user's own.
/// </summary>
public class ClubCreatePopup : MonoBehaviour
{
    [SerializeField] private InputField clubName;
    [SerializeField] private InputField clubInfo;
    [SerializeField] private Button createButton;

    /// <summary>
    /// The Post coroutine runs on this component, so if the popup is deactivated before the reply
    /// arrives, the coroutine stops and the callback never runs.
    /// </summary>
    private NetworkHelper networkHelper = new NetworkHelper();

    [Serializable]
    private class CreateClub : ServerRequest
    {
        public string name;
        public string info;
    }

    private void Start()
    {
        // Added once in Start, so showing the popup again does not stack listeners.
        createButton.onClick.AddListener(CreateClubRequest);
    }

    private void OnEnable()
    {
        clubName.text = "";
        clubInfo.text = "";
    }

    private void CreateClubRequest()
    {
        CreateClub request = new CreateClub();
        request.user_hash = UserInfo.UserHash;
        request.name = clubName.text;
        request.info = clubInfo.text;
        StartCoroutine(networkHelper.Post("service/clubs/create_club", JsonUtility.ToJson(request), response =>
        {
            ServerResponse serverResponse = JsonUtility.FromJson<ServerResponse>(response);
            ClubsScreenController clubsScreen = FindObjectOfType<ClubsScreenController>();
            if (!serverResponse.success)
            {
                PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], ResponseCodesMessages.messages[serverResponse.code]);
            }
            clubsScreen.HideCreateClubPopup();
            clubsScreen.GetClubs();
        }));
    }
}
