using System;

/// <summary>
/// Backgammon lobby list (short and long). content is null when the JSON has no content array;
/// callers replace it with an empty array.
/// </summary>
[Serializable]
public class LobbyMessageData : BaseMessageData
{
    public SBLobbyGame[] content;
    public bool success;
    public int code;
}
