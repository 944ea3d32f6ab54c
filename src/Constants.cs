/// <summary>
/// Shared constants of the menu.
/// </summary>
public static class Constants
{
    /// <summary>
    /// The game types of the login's game_types and of GamesLobbyList.selectedGameType.
    /// </summary>
    public static class GameTypes
    {
        public const int RALVEVEX = 1;
        public const int LONG_BACKGAMMON = 2;
        public const int SHORT_BACKGAMMON = 3;
    }
}
