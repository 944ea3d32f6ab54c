/*
 * UpdateInfo reads lobby.Tournament, gives its name and game type back to the lobby controller and
 * fills four texts; OnDisableObject blanks them. It keeps no state, so it must run after the
 * lobby's Tournament is set.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The lobby's info tab: the tournament's name, game, start, entry and players.
/// </summary>
public class TournamentLobbyInfo : MonoBehaviour
{
    [SerializeField] private ShortBackgammon.TournamentLobbyController lobby;
    [SerializeField] private Text startText;
    [SerializeField] private Text enterAmountText;
    [SerializeField] private Text playersText;
    [SerializeField] private Text statusText;

    public void UpdateInfo()
    {
        Tournament tournament = lobby.Tournament;
        lobby.TournamentName = tournament.tournamentName;
        lobby.TournamentGameTypeText = tournament.gameType;
        startText.text = TournamentUtilit.ConvertUnixTime(tournament.ts_start + CurrentMillis.TimeDifferencesWithServer).ToString("dd.MM.yyyy HH:mm");
        enterAmountText.text = tournament.enterAmount.Amount();
        // Shows participants against the minimum: 3 registered with a minimum of 8 gives "3 / 8".
        playersText.text = tournament.participants.Count + " / " + tournament.minPlayers;
        statusText.text = tournament.status.ToString();
    }

    public void OnDisableObject()
    {
        startText.text = enterAmountText.text = playersText.text = statusText.text = "";
    }
}
