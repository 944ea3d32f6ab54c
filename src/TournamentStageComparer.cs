using System.Collections.Generic;

/// <summary>
/// Orders a tournament's stages by their number, so the current stage comes last.
/// </summary>
public class TournamentStageComparer : IComparer<TournamentStage>
{
    public int Compare(TournamentStage x, TournamentStage y)
    {
        return x.stageId.CompareTo(y.stageId);
    }
}
