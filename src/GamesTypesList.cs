/*
 * Shows only the game buttons for the types listed in UserDataManager.game_types. Every button is
 * hidden on enable and then switched back on for each listed type. The tournament button is
 * optional and is skipped when it is unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class GamesTypesList : MonoBehaviour
{
    [SerializeField] private Button backgammonGameButton;
    [SerializeField] private Button shortBackgammonGameButton;
    [SerializeField] private Button ralvevexGameButton;
    [SerializeField] private Button tournamentLobbyButton;

    private void OnEnable()
    {
        this.backgammonGameButton.gameObject.SetActive(false);
        this.shortBackgammonGameButton.gameObject.SetActive(false);
        this.ralvevexGameButton.gameObject.SetActive(false);
        if (this.tournamentLobbyButton != null)
        {
            this.tournamentLobbyButton.gameObject.SetActive(false);
        }

        var gameTypes = UserDataManager.Instance.game_types;
        // A null or empty list leaves every button hidden.
        if (gameTypes != null && gameTypes.Length > 0)
        {
            // Only the first element is compared with 0: a list starting with 0 shows every button
            // and ignores the rest of the list.
            if (gameTypes[0] == 0)
            {
                this.backgammonGameButton.gameObject.SetActive(true);
                this.shortBackgammonGameButton.gameObject.SetActive(true);
                this.ralvevexGameButton.gameObject.SetActive(true);
                if (this.tournamentLobbyButton != null)
                {
                    this.tournamentLobbyButton.gameObject.SetActive(true);
                }
            }
            else
            {
                // Otherwise each value switches on its matching button; values that match no case
                // are skipped, and a duplicate just shows the same button again.
                foreach (var gameType in gameTypes)
                {
                    switch (gameType)
                    {
                        case Constants.GameTypes.RALVEVEX:
                            this.ralvevexGameButton.gameObject.SetActive(true);
                            break;
                        case Constants.GameTypes.LONG_BACKGAMMON:
                            this.backgammonGameButton.gameObject.SetActive(true);
                            break;
                        case Constants.GameTypes.SHORT_BACKGAMMON:
                            this.shortBackgammonGameButton.gameObject.SetActive(true);
                            break;
                        case (int)GameType.Tournament:
                            if (this.tournamentLobbyButton != null)
                            {
                                this.tournamentLobbyButton.gameObject.SetActive(true);
                            }
                            break;
                    }
                }
            }
        }
    }
}
