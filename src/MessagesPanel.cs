/*
 * Switches between the message list and a single message's view, and always starts on the list
 * whenever the panel is enabled.
 */
using UnityEngine;

public class MessagesPanel : MonoBehaviour
{
    public MessagesList messagesList;
    public MessageContent messageContent;
    private void OnEnable()
    {
        ShowList();
    }

    public void ShowList()
    {
        messagesList.gameObject.SetActive(true);
        messageContent.gameObject.SetActive(false);
    }

    public void ShowMessageContent(MessagesListItem messagesListItem)
    {
        messagesList.gameObject.SetActive(false);
        // The content view is activated first and then filled from the chosen list item.
        messageContent.gameObject.SetActive(true);
        messageContent.Init(messagesListItem);
    }
}
