/// <summary>
/// Integer codes for why a game ended, numbered 0 to 12. Each pair of first and second player cases
/// takes adjacent values, and a reason read from a game must equal one of these constants exactly.
/// </summary>
public class HighLowEndGameReason
{
    public const int CANCEL_BY_INITIATOR = 0;
    public const int OUT_OF_MOVES = 1;
    public const int OUT_OF_TIME = 2;
    public const int FIRST_PLAYER_OUT_OF_MONEY = 3;
    public const int SECOND_PLAYER_OUT_OF_MONEY = 4;
    public const int FIRST_PLAYER_OUT_OF_MONEY_FOR_BET = 5;
    public const int SECOND_PLAYER_OUT_OF_MONEY_FOR_BET = 6;
    public const int FIRST_PLAYER_LEFT_GAME = 7;
    public const int SECOND_PLAYER_LEFT_GAME = 8;
    public const int FIRST_PLAYER_HASH_REPLACE_ERROR = 9;
    public const int SECOND_PLAYER_HASH_REPLACE_ERROR = 10;
    public const int FIRST_PLAYER_HASH_COMPARSION_ERROR = 11;
    public const int SECOND_PLAYER_HASH_COMPARSION_ERROR = 12;
}
