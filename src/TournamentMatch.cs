using System;

/// <summary>
/// A game of a tournament stage; matchId is its game id.
/// </summary>
[Serializable]
public class TournamentMatch
{
    public long matchId;
    public TournamentMatchStatus status;
    public string firstPlayerName;
    public string secondPlayerName;
    public long winnerId;
}
