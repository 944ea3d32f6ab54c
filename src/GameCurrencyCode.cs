/// <summary>
/// Currency codes of games and lobby messages.
/// </summary>
public static class GameCurrencyCode
{
    public const int DIAMONDS = 1;
    public const int GOLD = 2;
    public const int TOURNAMENT = 3;
}
