using UnityEngine;
using UnityEngine.UI;

public class GamesNotificationButton : MonoBehaviour
{
    public GamesLobbyList gamesLobbyList;
    public Badge badge;

    private void OnEnable()
    {
        // Subscribes before asking for an update, so the response to UpdateSubscribtionsList is
        // not missed.
        SingletonBehaviour<UserDataManager>.Instance.subsListUpdated += SubsListWasUpdated;

        badge.Number = 0;

        if (SingletonBehaviour<UserDataManager>.Instance.subsListWasUpdatedOnce)
        {
            SubsListWasUpdated(SingletonBehaviour<UserDataManager>.Instance.subs);
        }
        else
        {
            SingletonBehaviour<UserDataManager>.Instance.UpdateSubscribtionsList();
        }
    }

    private void OnDisable()
    {
        // The manager singleton may already be gone during shutdown.
        if (SingletonBehaviour<UserDataManager>.Instance != null)
        {
            SingletonBehaviour<UserDataManager>.Instance.subsListUpdated -= SubsListWasUpdated;
        }
    }

    /// <summary>
    /// The badge counts only subscriptions whose game type matches the type selected in the lobby.
    /// </summary>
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
