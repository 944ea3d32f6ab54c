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

    public long ClubId { get; set; }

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
