using System;
using UnityEngine;

/// <summary>
/// The club the user has entered: its id and hash, and the user's role in it.
/// </summary>
public class ClubController : MonoBehaviour
{
    private NetworkHelper networkHelper = new NetworkHelper();

    public string club_hash;

    public bool creator;

    public bool agent;

    public long[] messagesIds;

    public bool sublub;

    public ClubInfo clubInfo;

    public AvatarLoader avatarLoader;

    public GameObject tournamentLobby;

    public GameObject tournamentHall;

    /// <summary>
    /// The screens inside the club, each shown by its object's name.
    /// </summary>
    public GameObject[] inClubScreens;

    public long ClubId { get; set; }

    /// <summary>
    /// The user's balance in this club, as GetBalanceParticipant last read it.
    /// </summary>
    public float Amount => UserDataManager.Instance.participantMoney;

    /// <summary>
    /// The club's avatar in the panel's header; the roles do not change it.
    /// </summary>
    public void SetAvatar(string avatar, bool agent = false, bool creator = false)
    {
        avatarLoader.LoadAvatar(avatar);
    }

    /// <summary>
    /// Shows the screen of that name and hides the other screens of the club.
    /// </summary>
    public void ShowInClubScreen(string screenName)
    {
        foreach (GameObject screen in inClubScreens)
        {
            screen.SetActive(screen.name == screenName);
        }
    }

    public void ActivateScreen(string screenName)
    {
        Array.Find(inClubScreens, screen => screen.name == screenName).SetActive(true);
    }

    public void HideInClubScreen(string screenName)
    {
        Array.Find(inClubScreens, screen => screen.name == screenName).SetActive(false);
    }

    /// <summary>
    /// Asks the server for the user's balance in this club, after an entry fee or rebuy changed it.
    /// </summary>
    public void GetBalanceParticipant()
    {
        ClubServerRequest request = new ClubServerRequest();
        request.user_hash = UserInfo.UserHash;
        request.club_hash = club_hash;
        string json = JsonUtility.ToJson(request);

        StartCoroutine(networkHelper.Post("service/clubs/get_balance_participant", json, response =>
        {
            BalanceResponse serverResponse = JsonUtility.FromJson<BalanceResponse>(response);
            if (serverResponse.success)
            {
                UserDataManager.Instance.participantMoney = serverResponse.content;
            }
        }));
    }

    [Serializable]
    private class BalanceResponse : ServerResponse
    {
        public float content;
    }
}
