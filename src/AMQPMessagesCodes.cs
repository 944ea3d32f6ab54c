/// <summary>
/// Integer constants for client request codes and server status codes, split into two groups by the
/// comments inside the class.
/// </summary>
public class AMQPMessagesCodes
{
    //Client requests
    public const int PING_LOBBY = 1022;
    public const int UPDATE_LOBBY = 11;
    public const int NEW_GAME = 2;
    public const int JOIN_GAME = 3;
    public const int END_GAME = 4;
    public const int CANCEL_GAME = 5;

    public const int SHOW_RNG_SLIDER = 1019;
    public const int SEND_PLAYER_RNG_HASH = 1001;
    public const int SEND_PLAYER_RNG_NUBMER = 1002;
    public const int PLAYER_IN_GAME = 1003;

    public const int PLAYER_RATE = 1004;
    public const int PLAYER_BET = 1005;
    public const int NEXT_PLAYER = 1007;
    public const int REROLL = 1008;
    public const int UPDATE_GAME = 1009;
    public const int PING = 1010;
    public const int ADD_MONEY = 1011;
    public const int CONFIRM_PLAYER = 1012;
    public const int DECLINE_PLAYER = 1013;
    public const int ADD_MONEY_DECLINE = 1014;
    public const int WAIT_PLAYER_TIMER_EXPIRE = 1015;
    public const int FORCE_END_GAME = 1016;
    public const int ADD_MONEY_REQUEST = 1017;
    public const int JOIN_TO_ENDED_GAME_ERROR = 1018;

    /// <summary>
    /// Request codes are not in numeric order (1036 to 1038 come before 1027), so a new code must
    /// be checked against the whole request list; no value in it currently repeats.
    /// </summary>
    public const int CHIP_MOVE_REQUEST = 1023;

    public const int CHIP_DISCARD_REQUEST = 1036;

    public const int NO_MOVES_MESSAGE = 1037;

    public const int REQUEST_DOUBLE = 1038;

    public const int CONFIRM_DOUBLE = 1027;


    public const int DECLINE_DOUBLE = 1028;

    public const int ADD_TIME_REQUEST = 1029;

    public const int TIME_BANK_USED = 1030;

    public const int REVENGE_REQUEST = 1024;
    public const int REVENGE_CONFIRM = 1025;
    public const int REVENGE_DECLINE = 1026;

    public const int UNDO_MOVE = 1031;

    public const int FORCE_CANCEL_GAME = 1032;

    public const int REQUEST_REDOUBLE = 1033;

    public const int JOIN_GAME_AS_SPECTATOR = 1034;

    public const int EXIT_GAME_AS_SPECTATOR = 1035;

    public const int RNG_ERROR = 1040;

    public const int GAME_ERROR = 1042;

    //Server status codes
    public const int NONE = 0;
    /// <summary>
    /// Some status values equal request codes: 2 is also NEW_GAME, 1003 is PLAYER_IN_GAME, 1007 is
    /// NEXT_PLAYER, and 1012 to 1016 are CONFIRM_PLAYER through FORCE_END_GAME. A number therefore
    /// only has meaning together with the field it arrived in.
    /// </summary>
    public const int OK = 1;
    public const int USER_ALREADY_IN_GAME = 2;

    public const int USER_NOT_EXISTS = 1003;

    public const int NOT_MEMBER = 1007;

    public const int NO_FUNDS = 1047;

    public const int GAME_NOT_EXISTS = 1012;
    public const int GAME_STARTED = 1013;
    public const int GAME_OVER = 1014;
    public const int INITIATOR_CONNECTION_PROBLEM = 1015;
    public const int GAME_CANCELLED = 1016;

    public const int GAME_OVER_YOU_LOST = 1201;

    public const int GAME_OVER_YOU_WIN = 1202;

    public const int GAME_IS_NOT_BEGIN_YET = 1048;

    public const int GAME_IS_PRIVATE = 1049;

    public const int GAME_IS_RESUMED = 1050;
}
