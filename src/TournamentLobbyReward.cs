using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The lobby's reward tab: one row for each place with a prize.
/// </summary>
public class TournamentLobbyReward : MonoBehaviour
{
    [SerializeField] private ShortBackgammon.TournamentLobbyController lobby;
    [SerializeField] private Text rowPrefab;
    [SerializeField] private GameObject content;

    public void UpdateInfo()
    {
        content.Clear();
        for (int i = 0; i < lobby.Tournament.prizes.Count; i++)
        {
            Instantiate(rowPrefab, content.transform).text = (i + 1) + ": " + lobby.Tournament.prizes[i].Amount();
        }
    }
}
