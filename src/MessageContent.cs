/*
 * Shows one message opened from the list, with avatar, sender, date, subject and body. It also
 * offers a back button to the list and an edit button for permitted viewers.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageContent : MonoBehaviour
{
    [SerializeField] private AvatarLoader avatarLoader;
    [SerializeField] private Text from;
    private string sender = "";
    [SerializeField] private Text to;
    [SerializeField] private Text date;
    [SerializeField] private Text subject;
    [SerializeField] private Text message;
    [SerializeField] private Button backButton;
    [SerializeField] private Button editMessageButton;
    private long messageId;
    private bool only_agents;

    private void Start()
    {
        // The back action goes to the parent MessagesPanel, which hides this view and shows the
        // list again.
        backButton.onClick.AddListener(GetComponentInParent<MessagesPanel>().ShowList);
        editMessageButton.onClick.AddListener(EditMessage);
    }
    public void Init(MessagesListItem messageItem)
    {
        avatarLoader.LoadAvatar(messageItem.Avatar);
        from.text = messageItem.From;
        date.text = messageItem.Date;
        subject.text = messageItem.Subject;
        message.text = messageItem.Message;
        sender = messageItem.sender;
        // The id and audience flag are kept only so that EditMessage can hand them to the form.
        messageId = messageItem.id;
        only_agents = messageItem.OnlyAgents;
        ClubController clubController = GetComponentInParent<ClubController>();
        bool isOwner = clubController.creator;
        bool isAgent = clubController.agent;
        // The recipient field is always blanked, whatever the item holds.
        to.text = "";
        // Edit is offered when the message came from the owner and the viewer is the club creator,
        // or when it came from an agent and the viewer is an agent.
        editMessageButton.gameObject.SetActive(sender == "owner" && isOwner || (sender == "agent" && isAgent));
    }

    public void EditMessage()
    {
        // The message's audience goes to the form, so an edit keeps it unless the author changes it.
        PopupsController.GetPopup<MessageForm>().EditMessage(messageId, subject.text, message.text, only_agents, sender == "owner");
    }
}
