/*
 * Each enable copies the stored e-mail into the field, and send posts it with the user hash.
 * Success closes the popup and refreshes the user data; failure keeps it open behind an error
 * dialog.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Takes the user's e-mail and sends it to the server, which mails the confirmation; the e-mail
/// counts as confirmed once the user follows it.
/// </summary>
public class EmailConfirmationPopup : PopupComponent
{
    [SerializeField] private InputField emailInput;
    [SerializeField] private Button sendButton;
    [SerializeField] private Button closeButton;

    private NetworkHelper networkHelper = new NetworkHelper();

    private void Start()
    {
        sendButton.onClick.AddListener(SendEmail);
        closeButton.onClick.AddListener(Hide);
    }

    private void OnEnable()
    {
        // Refilled on every show, so text typed but not sent is dropped.
        emailInput.text = UserDataManager.Instance.email;
    }

    private void SendEmail()
    {
        string json = JsonUtility.ToJson(new EmailConfirmationRequest { user_hash = UserInfo.UserHash, email = emailInput.text });
        StartCoroutine(networkHelper.Post("service/client/confirm_email", json, response =>
        {
            ServerResponse sr = JsonUtility.FromJson<ServerResponse>(response);
            if (sr.success)
            {
                Hide();
                // Refreshed only after the server accepted the address, so the locally held user
                // data can follow its state.
                UserDataManager.Instance.UpdateUserData();
            }
            else
            {
                PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], ResponseCodesMessages.messages[sr.code]);
            }
        }));
    }
}

[System.Serializable]
class EmailConfirmationRequest : ServerRequest
{
    /// <summary>
    /// JsonUtility writes this next to the inherited user_hash.
    /// </summary>
    public string email = "";
}
