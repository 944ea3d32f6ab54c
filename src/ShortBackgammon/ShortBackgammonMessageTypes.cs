namespace ShortBackgammon
{
    /// <summary>
    /// Action ids of the short-backgammon lobby messages, the same numbers the long-backgammon lobby
    /// uses.
    /// </summary>
    public enum ShortBackgammonMessageTypes
    {
        CreateGame = 2,
        JoinGame = 3,
        UpdateLobby = 11,
        UnderConstruction = 1000,
        SBLobby = 1022,
        JoinGameAsSpectator = 1034
    }
}
