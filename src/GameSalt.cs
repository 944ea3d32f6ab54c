using System;

/// <summary>
/// The salt sent on joining a game, kept as JSON under the "gameSalt" preference so a reconnect to
/// the same game sends the same salt.
/// </summary>
[Serializable]
public class GameSalt
{
    public string salt;
    public long gameId;
}
