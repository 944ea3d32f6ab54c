/*
 * Holds the server's numeric result codes as int constants. RabbitResponseCodesMessage maps some
 * of those codes, and codes from AMQPMessagesCodes and TournamentMessagesCodes, to display texts.
 * The game texts come from LocalizationManager.LangDictionary and the tournament texts are fixed
 * strings. All keys share one Dictionary, so two sources with the same number would make its
 * initializer throw the first time the class is used.
 */
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Maps server response codes to display texts.
/// </summary>
public class RabbitResponseCodesMessage
{
    /// <summary>
    /// Built the first time the class is touched, from the language loaded then; switching language
    /// later does not update these texts, and a missing key throws during initialization.
    /// </summary>
    public static readonly Dictionary<int, string> messages = new Dictionary<int, string>()
    {
        { ResponseCodes.GAME_NOT_EXISTS, LocalizationManager.LangDictionary["AMQPMessagesCodes.GameNotExist"] },
        { ResponseCodes.USER_NOT_EXISTS, LocalizationManager.LangDictionary["AMQPMessagesCodes.PlayerNotExist"] },
        { ResponseCodes.NOT_MEMBER, LocalizationManager.LangDictionary["AMQPMessagesCodes.PlayerNotMember"] },
        { ResponseCodes.NO_FUNDS, LocalizationManager.LangDictionary["ResponseCodes.NO_FUNDS"] },
        { ResponseCodes.GAME_NOT_EXISTS_OR_STARTED, LocalizationManager.LangDictionary["AMQPMessagesCodes.GAME_STARTED"] },
        { ResponseCodes.GAME_OVER, LocalizationManager.LangDictionary["GameOver"] + "."},
        { AMQPMessagesCodes.GAME_OVER_YOU_LOST, LocalizationManager.LangDictionary["AMQPMessagesCodes.GAME_OVER_YOU_LOST"] },
        { AMQPMessagesCodes.GAME_OVER_YOU_WIN, LocalizationManager.LangDictionary["AMQPMessagesCodes.GAME_OVER_YOU_WIN"] },
        { AMQPMessagesCodes.GAME_IS_NOT_BEGIN_YET, LocalizationManager.LangDictionary["AMQPMessagesCodes.GAME_IS_NOT_BEGIN_YET"] },
        { AMQPMessagesCodes.GAME_IS_PRIVATE, LocalizationManager.LangDictionary["Clubs.PrivateRoom"] },

        { TournamentMessagesCodes.ALREADY_REGISTERED, "Вы уже зарегистрированны в турнире" },
        { TournamentMessagesCodes.CAN_NOT_REGISTER, "Ошибка регистрации в турнире" },
        { TournamentMessagesCodes.TOURNAMENT_NOT_FOUND, "Турнир не найден" },
        { TournamentMessagesCodes.CLUB_AMOUNT_NOT_CHANGED, "Ошибка изменения клубного счета" },
        { TournamentMessagesCodes.NOT_REGISTERED, "Пользователь не зарегистрирован в турнире" },
        { TournamentMessagesCodes.STAGE_NOT_FOUND, "Тур не найден" },
        { TournamentMessagesCodes.TOURNAMENT_IS_SOON, "Скоро начнется турнир, нельзя вступить в игру" },
    };
}

/// <summary>
/// Numeric codes returned by the server in ServerResponse.code.
/// </summary>
public class ResponseCodes
{
    /// <summary>
    /// Constants are compiled into each use as literals, so changing a value here changes every
    /// comparison that names it. Zero is also the default of any int field, so an unset int code
    /// equals NONE.
    /// </summary>
    public const int NONE = 0;
    /// <summary>
    /// The reply handlers in this code test the reply's success flag, not a comparison with this
    /// value.
    /// </summary>
    public const int OK = 1;
    public const int LOGIN_GIFT_GOLD = 2;
    /// <summary>
    /// Handled specially by NetworkHelper: it shows the maintenance text and stops all further
    /// requests.
    /// </summary>
    public const int UNDER_CONSTRUCTION = 1000;
    /// <summary>
    /// Same value as STOP_TRANSFER_INI_NOT_MEMBER, so a comparison with either matches both.
    /// </summary>
    public const int UNDER_CONSTRUCTION_BI = 1051;
    /// <summary>
    /// Shares 1052 with STOP_TRANSFER_MASTER_GAME, so the two cannot be told apart by value.
    /// </summary>
    public const int UNDER_CONSTRUCTION_LB = 1052;
    /// <summary>
    /// Same value as STOP_TRANSFER_NO_FUNDS_AGENT, so a comparison with either matches both.
    /// </summary>
    public const int UNDER_CONSTRUCTION_SB = 1053;
    /// <summary>
    /// From 1001 up to 1075, each following name adds one, apart from the step from 1066 to 1068.
    /// </summary>
    public const int ACCESS_DENIED = 1001;
    public const int DATA_NOT_FOUND = 1002;
    /// <summary>
    /// Handled specially by NetworkHelper: it clears the stored user hash and returns to the menu.
    /// </summary>
    public const int USER_NOT_EXISTS = 1003;
    public const int USER_NOT_OWNER = 1004;
    public const int USER_NOT_AGENT = 1005;
    public const int USER_NOT_GAMBLED = 1006;
    /// <summary>
    /// Shown through RabbitResponseCodesMessage with the player-not-member text.
    /// </summary>
    public const int NOT_MEMBER = 1007;
    public const int NOT_SUBCLUB = 1008;
    public const int CLUB_NOT_EXISTS = 1009;
    public const int SUBJ_NOT_EXISTS = 1010;
    public const int AGENT_NOT_EXISTS = 1011;
    /// <summary>
    /// This code and the next two have texts in RabbitResponseCodesMessage; GAME_OVER's text is the
    /// localized word with a full stop added.
    /// </summary>
    public const int GAME_NOT_EXISTS = 1012;
    public const int GAME_NOT_EXISTS_OR_STARTED = 1013;
    public const int GAME_OVER = 1014;
    public const int ALREADY_DOUBLED = 1015;
    public const int LIMIT_TRIES_EXCEEDED = 1016;
    public const int WRONG_CODE = 1017;
    public const int WRONG_EMAIL = 1018;
    public const int WRONG_PACKAGE_NAME = 1019;
    public const int WRONG_QUERY = 1020;
    public const int WRONG_SMS_CODE = 1021;
    public const int EMPTY_CLUB_ID = 1022;
    public const int EMPTY_CLUB_NAME = 1023;
    public const int EMPTY_FILE = 1024;
    public const int EMPTY_GUID = 1025;
    public const int EMPTY_MESSAGE = 1026;
    public const int EMPTY_PHONE = 1027;
    public const int EMPTY_USER_ID = 1028;
    public const int EMPTY_USER_NAME = 1029;
    public const int CANNOT_CREATE_DIR = 1030;
    public const int CANNOT_CREATE_GUEST = 1031;
    public const int CANNOT_CREATE_MORE_ONE_CLUB = 1032;
    public const int CANNOT_CREATE_USER = 1033;
    public const int CANNOT_FIND_PRODUCT_ID = 1034;
    public const int CANNOT_LOAD_FILE = 1035;
    public const int CANNOT_SAVE_FILE = 1036;
    public const int CANNOT_SAVE_LOG = 1037;
    public const int OWNER_CANNOT_BE_AGENT = 1038;
    public const int OWNER_CANNOT_BE_USER = 1039;
    public const int DUPLICATE_CLUB_AGENT = 1040;
    public const int DUPLICATE_CLUB_ID = 1041;
    public const int DUPLICATE_CLUB_USER = 1042;
    public const int DUPLICATE_PHONE = 1043;
    public const int DUPLICATE_PURCHASE = 1044;
    public const int DUPLICATE_USER_ID = 1045;
    public const int DUPLICATE_USER_IN_GAME = 1046;
    /// <summary>
    /// Has a text in RabbitResponseCodesMessage; the two NO_FUNDS_* codes after it do not.
    /// </summary>
    public const int NO_FUNDS = 1047;
    public const int NO_FUNDS_CREATE_CLUB = 1048;
    public const int NO_FUNDS_OPPONENT = 1049;
    /// <summary>
    /// The STOP_TRANSFER_* codes fill 1050 to 1058, and two more sit at 1076 and 1077 at the end of
    /// the class.
    /// </summary>
    public const int STOP_TRANSFER_INI_GAME = 1050;
    public const int STOP_TRANSFER_INI_NOT_MEMBER = 1051;
    public const int STOP_TRANSFER_MASTER_GAME = 1052;
    public const int STOP_TRANSFER_NO_FUNDS_AGENT = 1053;
    public const int STOP_TRANSFER_NO_FUNDS_INI = 1054;
    public const int STOP_TRANSFER_NO_FUNDS_USER = 1055;
    public const int STOP_TRANSFER_NOT_MEMBERS = 1056;
    public const int STOP_TRANSFER_SUBCLUB_GAME = 1057;
    public const int STOP_TRANSFER_SUBJ_GAME = 1058;
    public const int AGENT_REWARD_NO_MORE_80 = 1059;
    public const int LOW_RATE = 1060;
    public const int PURCHASE_NOT_CONFIRMED = 1061;
    public const int PURCHASE_NOT_CONFIRMED_BUNDLE_ID_MISMATCH = 1062;
    public const int PURCHASE_NOT_CONFIRMED_CANNOT_REQUEST = 1063;
    public const int SMALL_AMOUNT_TO_CONVERT = 1064;
    public const int NO_DIAMONDS_TO_CONVERT = 1065;
    public const int USER_GAMBLING = 1066;
    /// <summary>
    /// The value after USER_GAMBLING is 1068, not 1067.
    /// </summary>
    public const int USER_BANED = 1068;
    public const int USER_BANED_OR_MEMBER = 1069;
    public const int CANNOT_FIND_OPPONENT_ID = 1070;
    public const int CANNOT_DEL_CLUB_ACTIVE_GAME = 1071;
    public const int EMPTY_FCM_TOKEN = 1072;
    public const int OTHER_USER_GAMBLING = 1073;
    public const int DUPLICATE_SUBSCRIPTION = 1074;
    public const int CANNOT_CHANGE_SUBSCRIPTION = 1075;

    /// <summary>
    /// The same value 2000 is used by RabbitResponseCodesMessage for a tournament message.
    /// </summary>
    public const int OPERATION_NOT_PERFORMED = 2000;

    /// <summary>
    /// Declared after 2000 but numbered 1076 and 1077, following CANNOT_CHANGE_SUBSCRIPTION;
    /// declaration order has no effect on the values.
    /// </summary>
    public const int STOP_TRANSFER_NO_FUNDS_AGENT_ACTIVE_GAME = 1076;
    public const int STOP_TRANSFER_NO_FUNDS_USER_ACTIVE_GAME = 1077;
}
