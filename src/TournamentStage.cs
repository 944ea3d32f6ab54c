using System;
using System.Collections.Generic;

/// <summary>
/// A tour of a tournament in the stage replies (2008, 2009); stageId is the tour's number, from 1.
/// PlayerInStage tells the asking player whether it plays in this tour.
/// </summary>
[Serializable]
public class TournamentStage
{
    public long stageId;
    public long tournamentId;
    public long stageStartTime;
    public bool PlayerInStage;
    public List<TournamentMatch> matches = new List<TournamentMatch>();
}
