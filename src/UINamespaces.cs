// The namespaces that ProfileScreen imports; none of the screens it uses is in them.
namespace UI
{
}

namespace UI.Views.RouletteView
{
}
