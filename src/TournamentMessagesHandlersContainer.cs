/// <summary>
/// Singleton MonoBehaviour type that adds no members of its own.
/// </summary>
public class TournamentMessagesHandlersContainer : SingletonBehaviour<TournamentMessagesHandlersContainer>
{
}
