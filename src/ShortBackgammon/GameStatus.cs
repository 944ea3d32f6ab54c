namespace ShortBackgammon
{
    /// <summary>
    /// Values of a game's status field. A lobby table can be joined or watched only while its game
    /// is active, so WAITING has the same value.
    /// </summary>
    public class GameStatus
    {
        public const int Active = 0;
        public const int WAITING = 0;
        public const int Ended = 1;
        public const int Canceled = 2;
    }
}
