// Part of the stand-in for the game's server: what its game tables share.
namespace GameServer;

/// <summary>A table's one delayed step and when it is due.</summary>
public class GameTable
{
    public long DueAt;
    public Action Due;
}

/// <summary>
/// The tables of one kind of game: the server's state, the broker, the lobby's updates, one lock,
/// and a timer that looks at the tables every half second.
/// </summary>
public abstract class GameTables
{
    protected readonly ServerState state;
    protected readonly Broker broker;
    protected readonly Action<Game> updateLobby;
    protected readonly object sync = new();
    readonly Timer timer;

    protected GameTables(ServerState state, Broker broker, Action<Game> updateLobby)
    {
        this.state = state;
        this.broker = broker;
        this.updateLobby = updateLobby;
        timer = new Timer(_ => Tick(), null, 500, 500);
    }

    protected static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    protected static void Later(GameTable table, long ms, Action action)
    {
        table.DueAt = Now + ms;
        table.Due = action;
    }

    /// <summary>Runs the table's delayed step once it is due.</summary>
    protected static void RunDue(GameTable table)
    {
        if (table.Due != null && Now >= table.DueAt)
        {
            var due = table.Due;
            table.Due = null;
            due();
        }
    }

    /// <summary>
    /// Why a revenge (1024) can't be offered: the other player is gone, or a player has less than
    /// the game's rate; OK when it can.
    /// </summary>
    protected static int RevengeRefusal(Game game, bool otherConnected) =>
        !otherConnected ? ResponseCodes.GAME_NOT_EXISTS
        : game.Participants.Where(x => x.Gamer).Any(x => x.User.Money(game.Currency) < game.Rate) ? ResponseCodes.NO_FUNDS
        : ResponseCodes.OK;

    /// <summary>Delayed steps, timers and the players' disconnects.</summary>
    protected abstract void Tick();
}
