// The short and long backgammon files import this namespace, but the types they share are also
// used by files that do not import it (HighLow and the global ones), so they are global and this
// namespace is empty.
namespace SharedBackgammon
{
}
