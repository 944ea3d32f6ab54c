using System;

/// <summary>
/// The tournament a game belongs to; a tournamentId of 0 means a game outside tournaments.
/// </summary>
[Serializable]
public class TournamentData
{
    public long tournamentId;
    public string tournamentName;
}
