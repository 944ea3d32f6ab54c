/// <summary>
/// Serializable group of five integer match counters with no logic of its own.
/// </summary>
[System.Serializable]
public class MatchData
{
    public int winPoints;
    public int maxPoints;
    public int firstPlayerPoints;
    public int secondPlayerPoints;
    public int gameCount;
}
