/// <summary>
/// A tournament's rebuy or its return (operation types 17 and 18), with its ticket.
/// </summary>
public class TournamentRebuyHistoryItem : OperationHistoryView
{
    public void Init(bool rebuy, string ts, int gameType, long tournamentId, float amount, float balance, long ticketNumber)
    {
        Show(rebuy ? LocalizationManager.LangDictionary["ReBuy1"] : "Rebuy returned", "tournament " + tournamentId + ", game " + gameType + ", ticket " + ticketNumber, ts, amount, balance);
    }
}
