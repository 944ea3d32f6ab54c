/*
 * Shows on a badge how many of the user's subscriptions match the lobby's selected game type, and
 * recounts whenever UserDataManager raises subsListUpdated.
 */
using UnityEngine;
using UnityEngine.UI;

public class GamesNotificationButton : MonoBehaviour
{
    public GamesLobbyList gamesLobbyList;
    public Badge badge;

    private void OnEnable()
    {
        UserDataManager.Instance.subsListUpdated += SubsListWasUpdated;

        // The badge is cleared first. It is then counted from the cached list if that list has
        // been loaded once; otherwise a list update is requested.
        badge.Number = 0;

        if (UserDataManager.Instance.subsListWasUpdatedOnce)
        {
            SubsListWasUpdated(UserDataManager.Instance.subs);
        }
        else
        {
            UserDataManager.Instance.UpdateSubscribtionsList();
        }
    }

    private void OnDisable()
    {
        if (UserDataManager.Instance != null)
        {
            UserDataManager.Instance.subsListUpdated -= SubsListWasUpdated;
        }
    }

    private void SubsListWasUpdated(SubscriptionData[] subs)
    {
        var count = 0;

        foreach (var subscriptionData in subs)
        {
            if (subscriptionData.game_type == gamesLobbyList.selectedGameType)
            {
                count++;
            }
        }

        badge.Number = count;
    }
}
