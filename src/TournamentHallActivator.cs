/// <summary>
/// Carries a tournament game's tournament and club from the game scene back to the menu, where the
/// clubs screen opens that tournament's hall when goToTournamentHall is set.
/// </summary>
public class TournamentHallActivator : SingletonBehaviour<TournamentHallActivator>
{
    public bool goToTournamentHall;

    public long tournament_id;

    public long club_id;
}
