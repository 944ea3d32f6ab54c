using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The lobby view the games lists share: currency tabs, the room list, the create, filter and
/// subscription buttons, and the loading and empty-list notes. It shows the list of the selected
/// game type, and its create and filter buttons open that type's popups.
/// </summary>
public class GamesLobbyList : MonoBehaviour
{
    /// <summary>
    /// A Constants.GameTypes value; -1 when none is selected.
    /// </summary>
    public int selectedGameType = -1;

    /// <summary>
    /// By game type, RALVEVEX first: each type's games list, create popup and filter popup (none for
    /// RALVEVEX, whose list hides the filter button).
    /// </summary>
    public GamesList[] gamesLists;

    public PopupComponent[] createGamePopups;

    public PopupComponent[] filterPopups;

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

    private void Start()
    {
        createGameButton.onClick.AddListener(() => createGamePopups[selectedGameType - 1].Show());
        filterButton.GetComponent<Button>().onClick.AddListener(() => filterPopups[selectedGameType - 1].Show());
    }

    private void OnEnable()
    {
        for (int i = 0; i < gamesLists.Length; i++)
        {
            gamesLists[i].gameObject.SetActive(i == selectedGameType - 1);
        }
    }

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
