/*
 * Declares integer-coded states and categories: tournament and match lifecycles, commission and
 * history filters, chip colours, boards, game kinds, languages, online game states, info pages and
 * reasons a game is killed.
 */
using UnityEngine;

public enum TournamentMatchStatus
{
    ParticipantWaiting = 0,
    InProcess = 1,
    Finished = 2,
    Canceled = 3
}

public enum TournamentStatus
{
    UnStart = 0,
    InProcess = 1,
    Finished = 2,
    OnBreak = 3,
    Canceled = 4
}

public enum CommissionType
{
    General = 0,
    Games = 1,
    Tournaments = 2,
    Sublubs = 3
}

public enum ChipColor
{
    White = 0,
    Black = 1,
    /// <summary>
    /// Yellow shares the value 1 with Black, so the two compare equal, and converting 1 back to a
    /// name cannot tell them apart.
    /// </summary>
    Yellow = 1
}

public enum BoardType
{
    OldBoard = 0,
    WoodenBoard = 1,
    /// <summary>
    /// BaseBoard and Backgammon share 0 with OldBoard, so all three are the same value at runtime.
    /// </summary>
    BaseBoard = 0,
    Backgammon = 0
}

public enum GameType
{
    All = 0,
    Ralvevex = 1,
    LongBackgammon = 2,
    ShortBackgammon = 3,
    Tournament = 4
}

public enum HistoryType
{
    AllOperations = 0,
    Commission = 1,
    Transfers = 2,
    GamesAndTournaments = 3,
    Compensation = 4
}

public enum Languages
{
    Russian = 0,
    English = 1
}

public enum GameState
{
    PlayerWaiting = 0,
    PlayerConfirmation = 1,
    InGame = 2,
    PlayerDisconnected = 3,
    BothPlayersDisconnected = 4,
    GameIsOver = 5
}

public enum InfoPanelWindows
{
    RND = 0,
    Rules = 1,
    Contacts =2,
    About = 3
}

public enum KillGameStatus
{
    /// <summary>
    /// These codes start at 10, not 0.
    /// </summary>
    NotStartedGame = 10,
    ConnectionProblem = 11,
    RngHistoryCheck = 12,
    RngHashCheck = 13,
    RngHashReplacement = 14
}
