/// <summary>
/// Currency codes of games and lobby messages.
/// </summary>
public static class GameCurrencyCode
{
    public const int DIAMONDS = 1;
    public const int GOLD = 2;
    public const int TOURNAMENT = 3;
}

/// <summary>
/// A game's currency as the history rows and the not-started game check name it.
/// </summary>
public static class GameCurrency
{
    public const string Diamond = "Diamond";
    public const string Gold = "Gold";
}
