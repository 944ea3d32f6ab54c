using UnityEngine;

/// <summary>
/// The club's menu, whose badge counts the unread club messages.
/// </summary>
public class ClubMenu : MonoBehaviour
{
    [SerializeField] private Badge unreadedMessagesBadge;

    public void SetUnreadedMessagesCount(int count)
    {
        unreadedMessagesBadge.Number = count;
    }
}
