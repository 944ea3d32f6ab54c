using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The lobby view the games lists share: currency tabs, the room list, the create, filter and
/// subscription buttons, and the loading and empty-list notes.
/// </summary>
public class GamesLobbyList : MonoBehaviour
{
    public TabsController tabsController;

    public Transform roomListParent;

    public Button createGameButton;

    public GameObject subscribtionButton;

    public GameObject filterButton;

    public GameObject filterIsEnabled;

    public Text emptyGamesStatus;

    public Image loadingGamesListIndicator;

    /// <summary>
    /// Shown only while the lobby is connected.
    /// </summary>
    public GameObject[] objects;

    public void SetObjectsVisibility(bool visible)
    {
        foreach (GameObject item in objects)
        {
            item.SetActive(visible);
        }
    }

    /// <summary>
    /// The open games list shows its games again, read through the filter just saved.
    /// </summary>
    public void UpdateRooms()
    {
        FindObjectOfType<ShortBackgammon.ShortBackgammonGamesList>()?.UpdateRooms();
        FindObjectOfType<LongBackgammon.LongBackgammonGamesList>()?.UpdateRooms();
        FindObjectOfType<HighLowGame.RalvevexGamesList>()?.UpdateRooms();
    }
}
