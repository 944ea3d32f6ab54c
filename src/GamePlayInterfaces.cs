/*
 * Declares two contracts: starting a purchase of a store item, and a board view that shows the
 * game id, stake, pip counts, currency icons and per-player info.
 */
using ShortBackgammon;

public interface IStoreController
{
    void Purchase(IapStoreItem storeItem);
}

internal interface IBoardInfo
{
    void SetupGameId(string gameId);

    void SetRate(string rate);

    void SetPlayerPips(int firstPlayerPips, int secondPlayerPips, bool localPlayerIsSecond, bool localPlayerInitiator, bool localPlayerInGame); //Pips - очки

    void SetupCurrencyImages(int currency, bool match = false, bool longgammon = false);

    void UpdatePlayerInfo(ShortBackgammon.Participant participant, bool firstPlayer, MatchData matchData, int maxRateFactor, BackgammonGame game);
}
