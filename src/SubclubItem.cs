/*
 * Fills one club row: either the loaded avatar or the default icon, plus the ID, name, amount and
 * a localized participant count. The ClubId and ClubAmount setters store the value and refresh
 * their text together.
 */
using UnityEngine;
using UnityEngine.UI;

public class SubclubItem : MonoBehaviour
{
    [SerializeField]
    private AvatarLoader avatarLoader;
    [SerializeField]
    private GameObject defaultClubIcon;
    [SerializeField]
    private Text clubIdText;
    [SerializeField]
    private Text clubName;
    [SerializeField]
    private Text clubAmountText;
    [SerializeField]
    private Text userCount;

    private long clubId;
    private long clubAmount;

    public long ClubId
    {
        get { return clubId; }
        set
        {
            clubId = value;
            // Prefixes the label, for example 42 gives "ID: 42".
            clubIdText.text = "ID: " + clubId;
        }
    }

    public long ClubAmount
    {
        get { return clubAmount; }
        set
        {
            clubAmount = value;
            clubAmountText.text = clubAmount.ToString();
        }
    }

    /// <summary>
    /// A null or empty avatar shows the default icon and hides the avatar image. Otherwise the
    /// image is shown and LoadAvatar is given the avatar string.
    /// </summary>
    public void Init(long clubId, string clubName, string avatar, long clubAmount, long participantsCount)
    {
        if (!string.IsNullOrEmpty(avatar))
        {
            avatarLoader.avatarImage.gameObject.SetActive(true);
            defaultClubIcon.SetActive(false);
            avatarLoader.LoadAvatar(avatar);
        }
        else
        {
            defaultClubIcon.SetActive(true);
            avatarLoader.avatarImage.gameObject.SetActive(false);
        }

        ClubId = clubId;
        this.clubName.text = clubName;
        ClubAmount = clubAmount;
        // The localized label is followed by ": " and the count, for example a count of 12 gives
        // "<label>: 12".
        userCount.text = LocalizationManager.LangDictionary["Clubs.Participants"] + ": " + participantsCount;
    }
}
