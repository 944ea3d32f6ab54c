/// <summary>
/// Adds the long-backgammon board data to the shared game state.
/// </summary>
[System.Serializable]
public class LongBackgammonGame : BackgammonGame
{
    public LongBackgammonBoardData boardData;
}
