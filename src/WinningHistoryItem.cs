/// <summary>
/// A game's winning or loss (operation types 9 and 10).
/// </summary>
public class WinningHistoryItem : OperationHistoryView
{
    public void Init(bool winning, string ts, int gameType, long gameId, float amount, float balance)
    {
        Show(winning ? LocalizationManager.LangDictionary["Winning"] : "Loss", Game(gameType, gameId), ts, amount, balance);
    }
}
