/*
 * Posts a push message built from the inspector fields userHash, subject and message, and logs
 * whether the server accepted it.
 */
using UnityEngine;

public class PushNotificationSender : MonoBehaviour
{
    public string userHash = "";
    public string subject = "";
    public string message = "";

    NetworkHelper networkHelper = new NetworkHelper();

	public void Send()
	{
        Debug.Log("Отправка...");
        // The recipient hash comes from the userHash field, not from UserInfo, so the message goes
        // to whatever hash is set here.
        PushMessageRequest request = new PushMessageRequest
        {
            user_hash = userHash,
            subject = subject,
            message = message
        };

        string json = JsonUtility.ToJson(request);
        StartCoroutine(networkHelper.Post("service/client/send_push_message", json, (string response) =>
        {
            ServerResponse serverResponse = JsonUtility.FromJson<ServerResponse>(response);

            if (serverResponse.success)
            {
                Debug.Log("Сообщение отправлено успешно!");
            }
            else
            {
                Debug.LogError("Ошибка отправки сообщения: " + serverResponse.code);
            }
        },
        (string error) =>
        {
            Debug.LogError("Ошибка: " + error);
        }));
    }

    class PushMessageRequest : ServerRequest
    {
        public string subject = "";
        public string message = "";
    }
}
