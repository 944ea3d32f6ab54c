/// <summary>
/// The main menu's bottom bar, which opens the menu's screens one at a time.
/// </summary>
public class MainBottomMenuScreen : ScreenComponent
{
    private ScreenComponent shownScreen;

    public void ShowStore()
    {
        ShowScreen(ScreensController.GetScreen<Store>());
    }

    public void ShowClubs()
    {
        ShowScreen(ScreensController.GetScreen<ClubsScreenController>());
    }

    public void ShowNews()
    {
        ShowScreen(ScreensController.GetScreen<NewsScreenController>());
    }

    public void ShowProfile()
    {
        ShowScreen(ScreensController.GetScreen<ProfileScreen>());
    }

    /// <summary>
    /// Hides the screen shown before and shows this one; null only hides. Showing the clubs screen
    /// again steps back inside it.
    /// </summary>
    public void ShowScreen(ScreenComponent screen)
    {
        if (shownScreen != null && shownScreen != screen)
        {
            shownScreen.Hide();
        }
        shownScreen = screen;
        if (screen != null)
        {
            screen.Show();
        }
    }
}
