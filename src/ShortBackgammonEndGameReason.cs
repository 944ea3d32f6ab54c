/*
 * Holds integer end-of-game reason codes as constants in a plain class.
 */
using UnityEngine;


public class ShortBackgammonEndGameReason
{
    public const int NORMAL = 0;
    public const int CANCEL_BY_INITIATOR = 1;
    public const int FIRST_PLAYER_GAVE_UP = 2;
    public const int SECOND_PLAYER_GAVE_UP = 3;
    public const int FIRST_PLAYER_TIME_OUT = 4;
    public const int SECOND_PLAYER_TIME_OUT = 5;
    /// <summary>
    /// Values don't follow declaration order: 6 is declared after 7 and 8, and no constant uses 9,
    /// 10 or 11, so refer to codes by name.
    /// </summary>
    public const int FIRST_PLAYER_LEFT_GAME = 7;
    public const int SECOND_PLAYER_LEFT_GAME = 8;
    public const int BOTH_PLAYERS_CONNECTION_PROBLEM = 6;
    public const int MOVES_CHECK_ERROR = 12;
    public const int PLAYER_HASH_COMPARSION_ERROR = 13;
    public const int PLAYER_HASH_REPLACE_ERROR = 14;
    public const int PLAYER_NUMBER_REPLACE_ERROR = 16;
    public const int TEST_CANCEL = 15;
    public const int BOTH_PLAYERS_GO_TO_TOURNAMENT = 17;

}
