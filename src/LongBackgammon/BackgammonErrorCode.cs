namespace LongBackgammon
{
    /// <summary>
    /// endGameReason values of an ended (status 1) or cancelled (status 2) long game. Reasons the
    /// short game also has keep its numbers (ShortBackgammonEndGameReason); the long-only ones take
    /// the numbers it skips, 9 to 11.
    /// </summary>
    public enum BackgammonErrorCode
    {
        GAME_ENDED = 1,
        GAME_CANCELED_OPPONENT_DISCONNECTED = 1,
        GAME_WIN_BY_GIVE_UP_REQUEST = 2,
        GAME_LOST_BY_GIVE_UP_REQUEST = 3,
        GAME_WIN_TIME_UP = 4,
        GAME_WIN_BY_FAILED_REALIZE = 9,
        GAME_WIN_BY_FIVE_ROLL = 10,
        GAME_WIN_BY_DOUBLING_GAVE_UP = 11,
        GAME_CANCELED_JOIN_TOURNAMENT = 17
    }
}
