/*
 * Show records the tournament and stage and activates the panel. Update then sends a stage ping
 * whenever three seconds have built up and the broker is connected. Replies arrive through an
 * event subscribed from Awake to OnDestroy. Only replies for the current tournament and stage
 * rebuild the rows, and only while the panel is active.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The games of one tour, kept current by the stage ping (2008) every 3 s while shown; a tap on a
/// running game watches it.
/// </summary>
public class TournamentTourStructure : MonoBehaviour
{
    public int gameType;
    public int maxPoints;

    [SerializeField] private Button rowPrefab;
    [SerializeField] private GameObject content;
    [SerializeField] private Button closeButton;

    private TournamentLobbyMessagesHandler lobbyMessagesHandler;
    private long tournamentId;
    private long stageId;
    private float pingTimer;

    private void Awake()
    {
        lobbyMessagesHandler = FindObjectOfType<TournamentLobbyMessagesHandler>();
        lobbyMessagesHandler.tournamentStageInfoUpdated += StageInfoReceived;
        closeButton.onClick.AddListener(() => gameObject.SetActive(false));
    }

    private void OnDestroy()
    {
        lobbyMessagesHandler.tournamentStageInfoUpdated -= StageInfoReceived;
    }

    public void Show(long tournamentId, long stageId)
    {
        this.tournamentId = tournamentId;
        this.stageId = stageId;
        content.Clear();
        // Starts full, so the first frame after Show pings at once.
        pingTimer = 3;
        gameObject.SetActive(true);
    }

    private void Update()
    {
        pingTimer += Time.deltaTime;
        // While disconnected the timer keeps growing, so a ping goes out on the first connected
        // frame and then every 3 s.
        if (pingTimer >= 3 && AMQPConnectionManager.Instance.IsConnected)
        {
            pingTimer = 0;
            lobbyMessagesHandler.SendStagePing(tournamentId, stageId, gameType, true);
        }
    }

    private void StageInfoReceived(TournamentStage stage)
    {
        if (!gameObject.activeInHierarchy || stage.tournamentId != tournamentId || stage.stageId != stageId)
        {
            return;
        }
        content.Clear();
        foreach (TournamentMatch match in stage.matches)
        {
            Button row = Instantiate(rowPrefab, content.transform);
            row.GetComponentInChildren<Text>().text = match.firstPlayerName + " - " + match.secondPlayerName + " " + match.status;
            // Only running matches can be tapped to watch.
            row.interactable = match.status == TournamentMatchStatus.InProcess;
            TournamentMatch watched = match;
            row.onClick.AddListener(() =>
            {
                // Both the short and the long match points are set before joining, whichever
                // variant gameType names.
                GameUtil.SetSBMatchPoints(maxPoints);
                GameUtil.SetLBMatchPoints(maxPoints);
                lobbyMessagesHandler.JoinGameAsSpectator(watched, gameType);
            });
        }
    }
}
