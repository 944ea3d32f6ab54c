using System;

/// <summary>
/// A tour of a tournament in the stage replies (2008, 2009).
/// </summary>
[Serializable]
public class TournamentStage
{
}
