/// <summary>
/// A commission on a tournament (operation types 2 and 6).
/// </summary>
public class CommissionTournament : OperationHistoryView
{
    public void Init(bool income, string ts, int gameType, long tournamentId, float amount, float balance)
    {
        Show(income ? "Tournament commission" : "Tournament commission returned", "tournament " + tournamentId + ", game " + gameType, ts, amount, balance);
    }
}
