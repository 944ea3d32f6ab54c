/*
 * A popup form for writing or editing a club message. CreateMessage and EditMessage both lead into
 * ShowMessagePopup, which fills the fields and shows the form. The send button checks the subject
 * and text, asks for confirmation, and then Send or Edit posts a JSON request. After the server
 * replies, the form deactivates itself. OnDisable then resets all per-message state, including the
 * onMessageSend callback, so callers must attach that callback again each time the form is shown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MessageForm : PopupComponent
{
    private NetworkHelper networkHelper = new NetworkHelper();

    [SerializeField] private InputField messageInputField;
    [SerializeField] private InputField subjectInputField;
    [SerializeField] private Button sendButton;
    [SerializeField] private Toggle allToggles;
    [SerializeField] private Toggle agentsToggles;
    [SerializeField] private GameObject content;
    [SerializeField] private GameObject loadingIndicator;
    /// <summary>
    /// Invoked only after a successful send or edit. It is cleared in OnDisable, so it lasts for
    /// one showing of the form.
    /// </summary>
    public Action onMessageSend;

    private string messageClubHash = "";
    private long messageId;
    /// <summary>
    /// True when the message targets only agents. Only the all toggle drives it, as the inverse of
    /// that toggle's state.
    /// </summary>
    private bool onlyAgents;
    private bool editMessage;
    private void Start()
    {
        // Only the all toggle has a listener, so the agents toggle never changes onlyAgents
        // directly.
        allToggles.onValueChanged.AddListener(AllTogglesValueChanged);
        sendButton.onClick.AddListener(ButtonAction);
    }

    private void AllTogglesValueChanged(bool isOn)
    {
        onlyAgents = !isOn;
    }

    /// <summary>
    /// Starts a new message for the given club with an empty subject and text and with the all
    /// toggle on.
    /// </summary>
    public void CreateMessage(string clubHash, bool byOwner)
    {
        ShowMessagePopup(clubHash, false, 0, "", "", false, byOwner);
    }

    /// <summary>
    /// Opens the form filled with an existing message. The club hash is left empty, and messageId
    /// identifies the message.
    /// </summary>
    public void EditMessage(long messageId, string subject, string message, bool onlyAgents, bool byOwner)
    {
        ShowMessagePopup("", true, messageId, subject, message, onlyAgents, byOwner);
    }

    public void ShowMessagePopup(string clubHash, bool editMessage, long messageId, string subject,
        string message, bool onlyAgents, bool byOwner)
    {
        messageClubHash = clubHash;
        this.editMessage = editMessage;
        this.messageId = messageId;
        subjectInputField.text = subject;
        messageInputField.text = message;
        // The toggle row, which is the toggle's parent, is shown only when byOwner is true.
        allToggles.transform.parent.gameObject.SetActive(byOwner);
        var rectTransform = messageInputField.GetComponent<RectTransform>();
        // Sets the message field's bottom offset to 260 when the toggle row is visible and to 180
        // when it is hidden.
        rectTransform.offsetMin = new Vector2(rectTransform.offsetMin.x, byOwner ? 260 : 180);
        // Setting isOn fires AllTogglesValueChanged only if the value actually changes, so
        // onlyAgents is also assigned directly below.
        allToggles.isOn = !onlyAgents;
        agentsToggles.isOn = onlyAgents;
        this.onlyAgents = onlyAgents;
        sendButton.GetComponentInChildren<Text>().text = editMessage ? LocalizationManager.LangDictionary["Save"] : LocalizationManager.LangDictionary["Send"];
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Runs each time the form is hidden, including after every server reply. It restores the
    /// loading indicator and the content so the next showing starts clean.
    /// </summary>
    private void OnDisable()
    {
        onMessageSend = null;
        messageId = 0;
        messageClubHash = "";
        editMessage = false;
        messageInputField.text = "";
        subjectInputField.text = "";
        loadingIndicator.SetActive(false);
        content.SetActive(true);
    }

    private void ButtonAction()
    {
        // The subject is checked before the text, so when both are empty only the subject error
        // appears. Nothing is sent until both are filled.
        if (string.IsNullOrEmpty(subjectInputField.text))
        {
            PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], LocalizationManager.LangDictionary["Different.EnterMessageSubject"]);
            return;
        }

        if (string.IsNullOrEmpty(messageInputField.text))
        {
            PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], LocalizationManager.LangDictionary["Different.EnterMessageText"]);
            return;
        }
        
        // Both paths show the same confirmation text; only the action run on confirm differs.
        if (editMessage)
        {
            PopupsController.GetPopup<ConfirmDialog>().ShowDialog(LocalizationManager.LangDictionary["Confirmation"], LocalizationManager.LangDictionary["Different.ShureSaveMessage"], new Action(Edit));
            return;
        }
        PopupsController.GetPopup<ConfirmDialog>().ShowDialog(LocalizationManager.LangDictionary["Confirmation"], LocalizationManager.LangDictionary["Different.ShureSaveMessage"], new Action(Send));
    }

    private void Edit()
    {
        // Swaps the form content for the loading indicator until the reply arrives.
        loadingIndicator.SetActive(true);
        content.SetActive(false);
        string requestJson = JsonUtility.ToJson(new EditMessageRequest()
        {
            user_hash = UserInfo.UserHash, club_hash = messageClubHash, message_id = messageId,
            subject = subjectInputField.text, message = messageInputField.text, only_agents = onlyAgents
        });
        StartCoroutine(networkHelper.Post("service/client/edit_club_message", requestJson, response =>
        {
            ServerResponse serverResponse = JsonUtility.FromJson<ServerResponse>(response);
            if (serverResponse.success)
            {
                onMessageSend?.Invoke();
                PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Succesfully"], LocalizationManager.LangDictionary["MessageModified"]);
                // Unlike Send, a successful edit also refreshes the MessagesPanel list.
                FindObjectOfType<MessagesPanel>().ShowList();
            }
            else
            {
                // The failure text is looked up by the server's response code.
                PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], ResponseCodesMessages.messages[serverResponse.code]);
            }

            // Runs on success and failure alike. Deactivating triggers OnDisable, which clears
            // onMessageSend after it has already been called above.
            gameObject.SetActive(false);
        }));
    }

    private void Send()
    {
        loadingIndicator.SetActive(true);
        content.SetActive(false);
        string requestJson = JsonUtility.ToJson(new SendMessageRequest()
        {
            user_hash = UserInfo.UserHash, club_hash = messageClubHash, 
            subject = subjectInputField.text, message = messageInputField.text, only_agents = onlyAgents
        });
        StartCoroutine(networkHelper.Post("service/client/send_club_message", requestJson, response =>
        {
            ServerResponse serverResponse = JsonUtility.FromJson<ServerResponse>(response);
            if (serverResponse.success)
            {
                onMessageSend?.Invoke();
                PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Succesfully"], LocalizationManager.LangDictionary["MessageSent"]);
            }
            else
            {
                PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], ResponseCodesMessages.messages[serverResponse.code]);
            }

            gameObject.SetActive(false);
        }));
    }

    /// <summary>
    /// Request bodies serialized by JsonUtility. Their public field names become the JSON keys, and
    /// the user and club hash fields are inherited from ClubServerRequest.
    /// </summary>
    private class SendMessageRequest : ClubServerRequest
    {
        public string subject;
        public string message;
        public bool only_agents;
    }

    /// <summary>
    /// Adds only the message id, so an edit sends every field of a new message plus message_id.
    /// </summary>
    private class EditMessageRequest : SendMessageRequest
    {
        public long message_id;
    }
}
