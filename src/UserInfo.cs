using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The signed-in player's credentials. The hash is kept in PlayerPrefs "user_hash"; the broker
/// login comes with each login reply.
/// </summary>
public class UserInfo : MonoBehaviour
{
    public static string UserHash
    {
        get { return PlayerPrefs.GetString("user_hash", ""); }
        set { PlayerPrefs.SetString("user_hash", value); }
    }

    public static string RabbitLogin;
    public static string RabbitPassword;
    public static string SelfQueue;
    public static string buildVersion = "1";

    // The user's name and avatar as the menu shows them, filled from the user's data.
    public Text nameText;
    public AvatarLoader avatarLoader;

    public string Name
    {
        get { return nameText.text; }
        set { nameText.text = value; }
    }

    private void OnEnable()
    {
        UserDataManager.Instance.userDataUpdated += FillInfo;
        FillInfo();
    }

    private void OnDisable()
    {
        if (UserDataManager.Instance != null)
        {
            UserDataManager.Instance.userDataUpdated -= FillInfo;
        }
    }

    private void FillInfo()
    {
        Name = UserDataManager.Instance.userName;
        avatarLoader.LoadAvatar(UserDataManager.Instance.avatar);
    }
}
