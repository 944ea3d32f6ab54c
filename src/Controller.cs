// HighLowGame/GameController.cs imports this namespace but uses no type from it.
namespace Controller
{
}
