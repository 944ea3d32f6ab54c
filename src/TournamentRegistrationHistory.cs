/// <summary>
/// A tournament's registration fee or its return (operation types 15 and 16).
/// </summary>
public class TournamentRegistrationHistory : OperationHistoryView
{
    public void Init(bool registration, string ts, int gameType, long tournamentId, float amount, float balance)
    {
        Show(registration ? LocalizationManager.LangDictionary["TournamentRegistration"] : "Registration returned", "tournament " + tournamentId + ", game " + gameType, ts, amount, balance);
    }
}
