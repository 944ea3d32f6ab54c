using UnityEngine;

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
}
