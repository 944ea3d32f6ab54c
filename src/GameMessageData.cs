using System;

/// <summary>
/// A game message: the game, its currency and one content value, sent as text (a salt, a hash, a
/// number or a winner flag). Replies also carry success and code.
/// </summary>
[Serializable]
public class GameMessageData : BaseMessageData
{
    public long game_id;
    public int currency;
    public string content;
    public bool success;
    public int code;
}
