using UnityEngine;

/// <summary>
/// The tournament whose games the history shows: its name and game type, set by the history row.
/// </summary>
public class TournamentGameRngHistory : MonoBehaviour
{
    public string TournamentName { get; set; }

    public int GameType { get; set; }
}
