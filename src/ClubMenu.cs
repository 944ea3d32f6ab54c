using UnityEngine;

/// <summary>
/// The club's menu, whose badge counts the unread club messages.
/// </summary>
public class ClubMenu : MonoBehaviour
{
    [SerializeField] private Badge unreadedMessagesBadge;

    /// <summary>
    /// On entering a club the badge counts the club's unread messages, from the ids that
    /// ClubsScreenController.EnterClub stores.
    /// </summary>
    private void OnEnable()
    {
        ClubController club = GetComponentInParent<ClubController>();
        SetUnreadedMessagesCount(UserDataManager.Instance.GetUnreadMessagesCountForClub(club.ClubId, club.messagesIds));
    }

    public void SetUnreadedMessagesCount(int count)
    {
        unreadedMessagesBadge.Number = count;
    }
}
