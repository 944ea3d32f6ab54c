/// <summary>
/// Adds no members; all its behaviour comes from ScreenComponent.
/// </summary>
public class StoreScreen : ScreenComponent
{
}
