/*
 * Subscribes in Awake and unsubscribes in OnDestroy, so replies arrive even while the list is
 * hidden, and each enable clears the rows and pings for the list. ShowList rebuilds one button per
 * tournament. A tap stores the tournament id on the lobby controller, then switches the club panel
 * to the lobby by its object name.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The club's tournament hall: asks for the tournaments (2004) when shown and lists them as they
/// come (2004, 2005); a tap opens that tournament's lobby.
/// </summary>
public class TournamentHallList : MonoBehaviour
{
    [SerializeField] private ClubController clubController;
    [SerializeField] private ShortBackgammon.TournamentLobbyController lobby;
    [SerializeField] private Button rowPrefab;
    [SerializeField] private GameObject content;

    private TournamentLobbyMessagesHandler lobbyMessagesHandler;

    private void Awake()
    {
        // Found once; with no active handler in the scene this is null, and the subscriptions
        // below throw.
        lobbyMessagesHandler = FindObjectOfType<TournamentLobbyMessagesHandler>();
        lobbyMessagesHandler.tournamentHallListRecieved += ShowList;
        lobbyMessagesHandler.tournamentHallListUpdated += ShowList;
    }

    private void OnDestroy()
    {
        lobbyMessagesHandler.tournamentHallListRecieved -= ShowList;
        lobbyMessagesHandler.tournamentHallListUpdated -= ShowList;
    }

    private void OnEnable()
    {
        content.Clear();
        lobbyMessagesHandler.SendTournamentHallPing(true);
    }

    private void ShowList(Tournament[] tournaments)
    {
        // Lists that arrive while hidden are dropped; the next enable asks again.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        content.Clear();
        foreach (Tournament tournament in tournaments)
        {
            Button row = Instantiate(rowPrefab, content.transform);
            row.GetComponentInChildren<Text>().text = tournament.tournamentName + " " + TournamentUtilit.ConvertUnixTime(tournament.ts_start + CurrentMillis.TimeDifferencesWithServer).ToString("dd.MM.yyyy HH:mm");
            // Copied per row so each listener opens its own tournament.
            long id = tournament.tournamentId;
            row.onClick.AddListener(() =>
            {
                lobby.tournamentId = id;
                clubController.ShowInClubScreen(lobby.name);
            });
        }
    }
}
