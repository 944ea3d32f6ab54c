/// <summary>
/// A commission on a game (operation types 1 and 5), from the player it names.
/// </summary>
public class CommissionHistoryItem : OperationHistoryView
{
    public void Init(bool income, string ts, int gameType, long gameId, string referalName, long referalId, string referalAvatar, float amount, float balance)
    {
        Show(income ? "Commission" : "Commission returned", Game(gameType, gameId) + ", " + referalName + " " + LocalizationManager.LangDictionary["TopMenu.ParticipantID"] + referalId, ts, amount, balance);
    }
}
