/*
 * Short-variant game: the shared game data plus short-board state, serialized together.
 */
namespace ShortBackgammon
{
    [System.Serializable]
    public class ShortBackgammonGame : BackgammonGame
    {
        public ShortBackgammonBoardData boardData;
    }
}
