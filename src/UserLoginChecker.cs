/*
 * Shows SetLoginTimeScreen when a user hash is stored, and the login screen when it is null or
 * empty.
 */
using UnityEngine;

public class UserLoginChecker : MonoBehaviour
{
    public void CheckUserLogin()
    {
        if (!string.IsNullOrEmpty(UserInfo.UserHash))
        {
            ScreensController.GetScreen<SetLoginTimeScreen>().Show();
            return;
        }

        ScreensController.GetScreen<LoginScreenController>().Show();
    }
}
