// LongBackgammonLobbyMessageHandler imports this namespace but uses no type from it.
namespace NotificationViewController
{
}
