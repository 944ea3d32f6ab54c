using System;
using System.Collections.Generic;

/// <summary>
/// A tournament in the hall list and lobby replies (2004 to 2007). PlayerInTournament tells the
/// asking player whether it is registered; prizes holds the prize of each place from the first.
/// </summary>
[Serializable]
public class Tournament
{
    public long tournamentId;
    public string tournamentName;
    public int gameType;
    public int maxPoints;
    public TournamentStatus status;
    public long ts_start;
    public float enterAmount;
    public bool reBuy;
    public float maxReBuyCost;
    public int minPlayers;
    public bool PlayerInTournament;
    public List<float> prizes = new List<float>();
    public List<ShortBackgammon.Participant> participants = new List<ShortBackgammon.Participant>();
    public List<TournamentStage> stages = new List<TournamentStage>();
}
