using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Greets the player at a tournament table until the first dice are rolled.
/// </summary>
public class TournamentWelcomeWindow : PopupComponent
{
	[SerializeField]
	private Text tournamentNameText;

	public void ShowWelcomeWindow(BackgammonGame game)
	{
		tournamentNameText.text = game.tournamentData.tournamentName;
		Show();
	}
}
