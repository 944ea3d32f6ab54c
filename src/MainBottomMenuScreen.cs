/// <summary>
/// The main menu's bottom bar, which opens the menu's screens.
/// </summary>
public class MainBottomMenuScreen : ScreenComponent
{
    public void ShowStore()
    {
        ScreensController.GetScreen<Store>().Show();
    }
}
