/// <summary>
/// A commission between a master club and its sub-club (operation types 3, 7 on games and 4, 8 on
/// tournaments).
/// </summary>
public class MasterclubCommission : OperationHistoryView
{
    public void Init(bool income, bool game, string ts, int gameType, long subclubId, float amount, float balance, string referalName, long referalId, string referalAvatar)
    {
        Show((income ? "Master club commission" : "Master club commission returned") + (game ? "" : ", tournament"), "sub-club " + subclubId + ", game " + gameType + ", " + referalName + " " + LocalizationManager.LangDictionary["TopMenu.ParticipantID"] + referalId, ts, amount, balance);
    }
}
