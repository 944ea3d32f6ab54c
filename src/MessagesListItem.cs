/*
 * Init keeps one message's data in properties and draws the sender, date, subject, avatar and
 * unread mark. A tap reaches the MessagesList and MessagesPanel above the cell, so the cell must
 * sit under both.
 */
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One club message in MessagesList; tapping it marks it read and opens its content.
/// </summary>
public class MessagesListItem : EnhancedScrollerCellView
{
    [SerializeField] private AvatarLoader avatarLoader;
    [SerializeField] private Text fromText;
    [SerializeField] private Text dateText;
    [SerializeField] private Text subjectText;
    [SerializeField] private GameObject unreadMark;
    [SerializeField] private Button button;

    public long id;
    public string sender;

    public string Avatar { get; private set; }
    public string From { get; private set; }
    public string Date { get; private set; }
    public string Subject { get; private set; }
    public string Message { get; private set; }
    public bool OnlyAgents { get; private set; }

    private void Start()
    {
        // Added once, in Start, so re-enabling a recycled cell does not add another listener.
        button.onClick.AddListener(OnClick);
    }

    /// <summary>
    /// The properties let MessagesPanel read the whole message from the cell it is handed in
    /// ShowMessageContent.
    /// </summary>
    public void Init(long id, bool onlyAgents, string avatar, string sender, string senderName, long senderId, string date, string subject, string message, bool read, bool owner)
    {
        this.id = id;
        this.sender = sender;
        Avatar = avatar;
        From = senderName;
        Date = date;
        Subject = subject;
        Message = message;
        OnlyAgents = onlyAgents;

        avatarLoader.LoadAvatar(avatar);
        fromText.text = senderName;
        dateText.text = date;
        subjectText.text = subject;
        unreadMark.SetActive(!read);
    }

    /// <summary>
    /// Reports the read to the list, clears the mark at once without waiting for a reply, then
    /// opens the content.
    /// </summary>
    private void OnClick()
    {
        GetComponentInParent<MessagesList>().ReadMessage(id);
        unreadMark.SetActive(false);
        GetComponentInParent<MessagesPanel>().ShowMessageContent(this);
    }
}
