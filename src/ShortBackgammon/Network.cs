// ShortBackgammonGameController imports this namespace but uses no type from it.
namespace ShortBackgammon.Network
{
}
