using UnityEngine;

/// <summary>
/// Shown at start when a user hash is stored: logs in, loads the user's data and goods, connects to
/// the broker and opens the main menu. A login reply that names a running game hands it to the
/// reconnect handler.
/// </summary>
public class SetLoginTimeScreen : ScreenComponent
{
    [SerializeField] private UserEnterController userEnterController;
    [SerializeField] private ReconnectMessagesHandler reconnectMessagesHandler;

    private void OnEnable()
    {
        userEnterController.SendRequest(LoginTimeSet);
    }

    private void LoginTimeSet(SetLoginTimeResponseContent content)
    {
        Hide();
        if (content == null)
        {
            ScreensController.GetScreen<LoginScreenController>().Show();
            return;
        }

        if (content.game_id != 0)
        {
            reconnectMessagesHandler.Reconnect(content.game_type, content.game_id, content.club_id, content.currency);
        }

        UserDataManager.Instance.UpdateUserData();
        UserDataManager.Instance.UpdateUserGoods();
        AMQPConnectionManager.Instance.Connect();

        ScreensController.GetScreen<TopPanelScreen>().Show();
        ScreensController.GetScreen<MainBottomMenuScreen>().Show();
    }
}
