using System;

/// <summary>
/// A backgammon table in the lobby lists, short and long; it has the fields of ShortBackgammon.Game.
/// </summary>
[Serializable]
public class SBLobbyGame : ShortBackgammon.Game
{
}
