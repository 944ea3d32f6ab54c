/*
 * Builds the lobby's structure tab from the lobby's tournament: each call clears the tab, then
 * adds one button per stage labelled with its tour number and match count, and a tap opens that
 * stage in the tour structure view.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The lobby's structure tab: one button for each tour; a tap opens that tour's games.
/// </summary>
public class TournamentLobbyStructure : MonoBehaviour
{
    [SerializeField] private ShortBackgammon.TournamentLobbyController lobby;
    [SerializeField] private TournamentTourStructure tourStructure;
    [SerializeField] private Button rowPrefab;
    [SerializeField] private GameObject content;

    public void UpdateInfo()
    {
        content.Clear();
        foreach (TournamentStage stage in lobby.Tournament.stages)
        {
            Button row = Instantiate(rowPrefab, content.transform);
            row.GetComponentInChildren<Text>().text = LocalizationManager.LangDictionary["Tour"] + " " + stage.stageId + ": " + stage.matches.Count;
            // Each row's listener captures its own copy of the stage id, read when the row is
            // built.
            long stageId = stage.stageId;
            row.onClick.AddListener(() => tourStructure.Show(lobby.tournamentId, stageId));
        }
    }
}
