/// <summary>
/// A game's compensation (operation types 11 and 12).
/// </summary>
public class GameCompensation : OperationHistoryView
{
    public void Init(bool income, string ts, int gameType, long gameId, float amount, float balance)
    {
        Show(income ? "Compensation" : "Compensation returned", Game(gameType, gameId), ts, amount, balance);
    }
}
