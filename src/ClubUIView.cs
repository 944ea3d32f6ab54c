/*
 * Displays one club row: name, ID, unread-message badge, avatar or default icon, and a role icon
 * derived from the relation string. FillData stores the model and populates the view. Start wires
 * the child button so that a click passes the stored model to the parent ClubsScreenController.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClubUIView : MonoBehaviour
{
    public Text clubNameText;
    public Text iDText;

    public GameObject userStateIcon;
    public GameObject agentIconIcon;
    public GameObject createIconIcon;

    public AvatarLoader avatarLoader;
    public GameObject defaultClubIcon;

    public Badge unreadMessagesBadge;

    public ClubModel clubModel;

    private long clubId;
    public long ClubId
    {
        get
        {
            return clubId;
        }
        // The setter keeps the "ID: " label in step with the stored id, e.g. 42 shows "ID: 42".
        set
        {
            clubId = value;
            iDText.text = "ID: " + clubId;
        }
    }
    
    public void FillData(ClubModel clubModel)
    {
        this.clubModel = clubModel;
        clubNameText.text = clubModel.name;
        ClubId = clubModel.club_id;

        // The comparisons are exact and case-sensitive. The agent or creator icon shows for those
        // relations; any other relation value shows the plain user icon.
        bool isAgentRelations = clubModel.relation.Equals("agent");
        bool isCreatorRelations = clubModel.relation.Equals("creator");
        unreadMessagesBadge.Number = UserDataManager.Instance.GetUnreadMessagesCountForClub(clubModel.club_id, clubModel.messages_ids);

        if(!string.IsNullOrEmpty(clubModel.avatar))
        {
            avatarLoader.avatarImage.gameObject.SetActive(true);
            defaultClubIcon.SetActive(false);
            avatarLoader.LoadAvatar(clubModel.avatar);
        }
        else
        {
            defaultClubIcon.SetActive(true);
            avatarLoader.avatarImage.gameObject.SetActive(false);
        }

        userStateIcon.SetActive(!isAgentRelations && !isCreatorRelations);
        agentIconIcon.SetActive(isAgentRelations);
        createIconIcon.SetActive(isCreatorRelations);
    }

    void Start()
    {
        // Takes the first Button in this object or its children. A click before FillData has run
        // would pass a null clubModel.
        var btn = this.gameObject.GetComponentInChildren<Button>();
        btn.onClick.AddListener(Click);
    }

    public void Click()
    {
        GetComponentInParent<ClubsScreenController>().ClubSelected(clubModel);
    }
}
