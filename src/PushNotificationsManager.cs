/*
 * Posts an FCM token for the current user to the server; the reply is parsed and its result is
 * ignored.
 */
using UnityEngine;

class SendFCMTokenRequest : ServerRequest
{
    public string fcm_token = "";
}

public class PushNotificationsManager : SingletonBehaviour<PushNotificationsManager>
{
    NetworkHelper networkHelper = new NetworkHelper();

    private void Start()
    {
        
    }

    private void SendFCMToken(string token)
    {
        SendFCMTokenRequest request = new SendFCMTokenRequest
        {
            user_hash = UserInfo.UserHash,
            fcm_token = token
        };

        string json = JsonUtility.ToJson(request);

        StartCoroutine(networkHelper.Post("service/client/set_fcm_token", json, (string response) =>
        {
            // The parsed response is neither stored nor checked, so a failed registration goes
            // unreported.
            JsonUtility.FromJson<ServerResponse>(response);
        }));
    }
}
